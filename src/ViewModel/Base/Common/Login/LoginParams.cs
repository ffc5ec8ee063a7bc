/*
 * Describes how a login should be attempted: an AuthOption plus, optionally, explicit login data
 * naming a cluster and at most one kind of credentials. Instances come only from the static
 * factories, and each overload without an option delegates with AuthOption.Default. Default and
 * With leave ExplicitLogin null, while the other factories fill it in. ChangeOption is the only
 * way to alter an instance after creation, and it does so in place.
 */
#region Using Directives

using Assets.Dependencies.Logging;
using Assets.Model;
using Assets.Model.Base.Gameplay.Login;
using Assets.Model.Gameplay.Login;
using JetBrains.Annotations;
using Assets.Model.Common.Logging;

#endregion

namespace Assets.ViewModel.Base.Common.Login {
	public class LoginParams {
		/// <summary>
		/// Private so that every instance passes through a factory that sets Option.
		/// </summary>
		private LoginParams() {
		}

		[NotNull] private static readonly ILog Log = LogManager.GetLogger(typeof (LoginParams));

		[NotNull] public AuthOption Option { get; private set; }
		[CanBeNull] public ExplicitLoginData ExplicitLogin { get; private set; }

		[NotNull]
		public static LoginParams Default() {
			return With(AuthOption.Default);
		}

		[NotNull]
		public static LoginParams With([NotNull] AuthOption option) {
			return new LoginParams {
				Option = option,
			};
		}

		[NotNull]
		public static LoginParams Global([NotNull] string email, [NotNull] string password, int? clusterId = null) {
			return Global(AuthOption.Default, email, password, clusterId);
		}

		[NotNull]
		public static LoginParams Global([NotNull] AuthOption option, [NotNull] string email, [NotNull] string password,
			int? clusterId = null) {
			return new LoginParams {
				Option = option,
				ExplicitLogin = new ExplicitLoginData {
					ClusterId = clusterId,
					GlobalCredentials = new GlobalAuthCredentials(email, password),
				},
			};
		}

		[NotNull]
		public static LoginParams Facebook(int? clusterId = null) {
			return Facebook(AuthOption.Default, clusterId);
		}

		[NotNull]
		public static LoginParams Facebook([NotNull] AuthOption option, int? clusterId = null) {
			return new LoginParams {
				Option = option,
				ExplicitLogin = new ExplicitLoginData {
					ClusterId = clusterId,
					FacebookCredentials = Assets.Model.AppModel.Social.Facebook.CreateCredentials(),
				},
			};
		}

		[NotNull]
		public static LoginParams Viber(int? clusterId = null) {
			return Viber(AuthOption.Default, clusterId);
		}

		[NotNull]
		public static LoginParams Viber([NotNull] AuthOption option, int? clusterId = null) {
			return new LoginParams {
				Option = option,
				ExplicitLogin = new ExplicitLoginData {
					ClusterId = clusterId,
					ViberCredentials = Assets.Model.AppModel.Social.Viber.CreateCredentials(),
				},
			};
		}

		[NotNull]
		public static LoginParams Cluster(int clusterId) {
			return Cluster(AuthOption.Default, clusterId);
		}

		[NotNull]
		public static LoginParams Cluster([NotNull] AuthOption option, int clusterId) {
			return new LoginParams {
				Option = option,
				ExplicitLogin = new ExplicitLoginData {
					ClusterId = clusterId
				},
			};
		}

		[NotNull]
		public static LoginParams NewGame(int clusterId) {
			return NewGame(AuthOption.Default, clusterId);
		}

		[NotNull]
		public static LoginParams NewGame([NotNull] AuthOption option, int clusterId) {
			// Sets NewGuest and the cluster but attaches no credentials.
			return new LoginParams {
				Option = option,
				ExplicitLogin = new ExplicitLoginData {
					NewGuest = true,
					ClusterId = clusterId
				},
			};
		}

		[NotNull]
		public LoginParams ChangeOption([NotNull] AuthOption option) {
			// Returns the same instance rather than a copy, so every holder of this object sees
			// the new option; the warning is logged only when the option differs according to !=.
			if (option != Option) {
				Log.WarnFormat("Auth: option changed from {0} to {1}", Option, option);
				Option = option;
			}

			return this;
		}
	}
}
