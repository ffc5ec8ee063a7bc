/*
 * Drives the login popup. Set fills the bindable properties from the popup State and from
 * AppModel.Auth, and it starts a user-note request when exactly one saved account block exists.
 * Each button handler either changes ShowMode, opens the ServerSelection popup with one of this
 * class's cluster callbacks, or asks AppViewModel.Login.RequestRestart for a login with matching
 * LoginParams. _passwordHash is shared between Set, the Password change handler and OnEnter, so a
 * prefilled hash is sent only while the password field is left untouched.
 */
namespace Assets.ViewModel.Base.Popups {
	using System.Linq;

	using Assets.Model.Base;
	using Assets.Model;
	using Assets.Model.Common.Logging;
	using Assets.Model.Base.Gameplay;
	using Assets.Model.Gameplay;
	using Assets.Model.Base.Gameplay.Login;
	using Assets.Model.Gameplay.Login;
	using Assets.Model.Gameplay.Users.Notes;
	using Assets.Model.Network.GameServer;
	using Assets.Model.Network.GameServer.Utils;
	using Assets.ViewModel.Base.Common.Contextes;
	using Assets.ViewModel.Common.Contextes;
	using Assets.ViewModel.Base.Common.Contextes.Core;
	using Assets.ViewModel.Common.Contextes.Core;
	using Assets.ViewModel.Base.Common.Login;
	using AuthOption = Assets.ViewModel.Base.Common.Login.AuthOption;
	using Assets.ViewModel.Base.Common.Navigation;
	using Assets.ViewModel.Common.Navigation;
	using Assets.ViewModel.Base.Controls;
	using Assets.ViewModel.Controls;
	
	using UnityEngine;

	using Assets.ViewModel.Base.Forms.Authorization;
	using Assets.ViewModel.Forms.Authorization;
	using Assets.Model.Common.Localization;
	using Assets.Model.Base.Common.Settings;
	using Assets.Model.Common.Settings;
	using Assets.Model.Base.Gameplay.Users;
	using Assets.Model.Gameplay.Users;
	using Assets.ViewModel.Popups;

	public class AuthorizationContext : PopupContext<AuthorizationContext.State> {
		/// <summary>
		/// Holds a Mode value as an int. Set switches it to 1 (LoginWithPlId) when the state asks
		/// for BraredexIdMode, and OnBackClick puts it back to Main.
		/// </summary>
		public readonly IntProperty ShowMode = new IntProperty();
		
		public readonly StringProperty Email = new StringProperty();
		public readonly StringProperty Password = new StringProperty();

		public readonly BoolProperty IsAdditionalInfoAvaliable = new BoolProperty();
		public readonly StringProperty AdditionalInfoText = new StringProperty();

		public readonly BoolProperty IsContinueBlockAvaliable = new BoolProperty();

		public readonly BoolProperty IsContinueBlockUserAvaliable = new BoolProperty();
		public readonly BoolProperty IsContinueBlockUserInLoading = new BoolProperty();
		public readonly BoolProperty IsUserLoadingFailed = new BoolProperty();

		public readonly BoolProperty ContinueBlockUserHasFacebook = new BoolProperty();
		public readonly BoolProperty ContinueBlockUserHasBraredexId = new BoolProperty();
		public readonly BoolProperty ContinueBlockUserHasViber = new BoolProperty();
		public readonly UserNoteContext ContinueBlockUser = new UserNoteContext();

		public readonly StringProperty ContinueInfoText = new StringProperty();

		public readonly BoolProperty CanUseFacebok = new BoolProperty();
		public readonly BoolProperty ShowViberButton = new BoolProperty();

		/// <summary>
		/// Hash taken from State. OnEnter sends it instead of hashing the Password text, and the
		/// Password change handler set up in Set clears it.
		/// </summary>
		private string _passwordHash;

		public AuthorizationContext() {
		}

		protected override void Set() {
			this.Email.Set(this.GetEmail());

			this._passwordHash = this.GetPasswordHash();
			// When a stored hash exists, Password gets a non-empty literal so that OnEnter's
			// empty-password check passes and the stored hash is sent, not an MD5 of this text.
			this.Password.Set(!string.IsNullOrEmpty(this._passwordHash) ? "fake_pass" : string.Empty);
			
			this.IsAdditionalInfoAvaliable.Set(true);
			this.AdditionalInfoText.SetLocalizedValue("forms-autorization-additionalLoginInfo");

			// Zero blocks leave the continue block hidden. One block shows the single user and
			// loads that user's note. Two or more show only the several-users text.
			var blocksCount = AppModel.Auth.GetUsersCount();
			if (blocksCount > 0) {
				this.IsContinueBlockAvaliable.Set(true);

				string continueInfoText;
				bool onlyOneUser = blocksCount == 1;
				this.IsContinueBlockUserAvaliable.Set(onlyOneUser);
				if (onlyOneUser) {
					var block = AppModel.Auth.GetFirstBlock();
					this.LoadUserNote(block);

					continueInfoText = Localizer.Instance.Localize("forms-autorization-continueBlock_singleUser");
				} else {
					continueInfoText = Localizer.Instance.Localize("forms-autorization-continueBlock_severalUsers");
				}

				this.ContinueInfoText.Set(continueInfoText);
			}

			this.CanUseFacebok.Set(AppViewModel.Facebook.CanUse);
			this.ShowViberButton.Set(AppViewModel.Viber.IsAvailable);

			// This handler is attached only after the initial Password.Set, so that assignment
			// cannot clear the hash. Any later edit nulls it, and OnEnter then hashes whatever was
			// typed.
			this.Password.OnChange += () => { this._passwordHash = null; };

			AppModel.Advertising.ReportLoginScreen();

			// CurrentState may be null when the popup is opened without a state.
			if (this.CurrentState != null && this.CurrentState.BraredexIdMode) {
				this.ShowMode.Set(1);
			}
		}

		public void OnEnter() {
			string errorMessage = null;
			// Checks run in order: empty email, then email format, then empty password. Only the
			// first failure is shown, and no login is requested.
			if (string.IsNullOrEmpty(this.Email.Value)) {
				errorMessage = Localizer.Instance.Localize("forms-registration-errorEmptyEmail");
			} else if (!AuthenticateCmd.EmailRegex.IsMatch(this.Email.Value)) {
				errorMessage = Localizer.Instance.Localize("forms-registration-errorNotValidEmail");
			} else if (string.IsNullOrEmpty(this.Password.Value)) {
				errorMessage = Localizer.Instance.Localize("forms-registration-errorEmptyPass");
			}

			if (!string.IsNullOrEmpty(errorMessage)) {
				AppViewModel.Dialogs.OpenMessageBox(errorMessage, DialogResult.Ok);

				return;
			}

			// Example: a prefilled hash with an untouched field sends the stored hash. After the
			// user types "abc", the handler has nulled it, so MD5("abc") is sent.
			var passwordHash = !string.IsNullOrEmpty(this._passwordHash)
				? this._passwordHash
				: SignatureUtils.GetMd5Hash(this.Password.Value);

			// Advertising logs out before the restart is requested with the trimmed email.
			AppModel.Advertising.Logout();
			AppViewModel.Login.RequestRestart(LoginParams.Global(this.Email.Value.Trim(), passwordHash));
		}

		public void OnForgotPassword() {
			GetActionLinkCmd linkAction = new GetActionLinkCmd(GetActionLinkCmd.LinkAction.ForgotPassword);
			linkAction.IfOk(
				delegate {
					Application.OpenURL(linkAction.Link);
				})
				.Execute();
		}

		public void OnNewGame() {
			// With exactly one cluster the server picker is skipped. A null list or several
			// clusters open ServerSelection instead, and it reports back through
			// OnNewGameClusterSelected.
			var clusters = AppModel.Auth.GetClusters();
			if (clusters != null && clusters.Count == 1) {
				this.OnNewGameClusterSelected(clusters.FirstOrDefault());
				return;
			}

			AppViewModel.Popups.CloseAllPopups();
			AppViewModel.Popups.Open(
				PopupType.ServerSelection, 
				new ServerSelectionPopupContext.State() {
					OnClusterSelect = this.OnNewGameClusterSelected
				});
		}

		public void OnContinueGame() {
			var blocksCount = AppModel.Auth.GetUsersCount();
			if (blocksCount <= 0) {
				return;
			}

			// A single saved block restarts straight into its cluster. Several blocks open the
			// picker in its continue view, and it reports back through OnContinueClusterSelected.
			if (blocksCount == 1) {
				var block = AppModel.Auth.GetFirstBlock();
				AppViewModel.Login.RequestRestart(LoginParams.Cluster(block.Cluster.Id));
			} else {
				AppViewModel.Popups.CloseAllPopups();
				AppViewModel.Popups.Open(
					PopupType.ServerSelection, 
					new ServerSelectionPopupContext.State() {
						ViewState = ServerSelectionPopupContext.ViewState.Countinue,
						OnClusterSelect = this.OnContinueClusterSelected
					});
			}
		}

		public void OnFacebookLogin() {
			// The current Facebook session is dropped before a new login starts. LoginWithFacebook
			// runs as the completion callback.
			AppViewModel.Facebook.Logout();

			AppViewModel.Facebook.Login(LoginWithFacebook);
		}

		public void OnViberLogin() {
			AppViewModel.Viber.Logout();

			AppViewModel.Viber.Login(LoginWithViber);
		}

		public void OnSupport() {
			AppViewModel.KayakoSupport.OpenSupportForm(null);
		}

		public void OnOpenLoginForm() {
			AppViewModel.Forms.Open(FormType.Login, new LoginContext.State() {
				ShowState = LoginContext.State.Operation.LinkAccount
			});
			AppViewModel.Forms.Close();
		}

		public void OnBraredexLogin() {
			ShowMode.Set((int)Mode.LoginWithPlId);
		}

		public void OnBackClick() {
			// Outside BraredexIdMode, Back only returns to the main view. In that mode it restarts
			// login, allowing a saved state when Auth has one and forcing a fresh login otherwise.
			if (this.CurrentState == null || !this.CurrentState.BraredexIdMode) {
				ShowMode.Set((int)Mode.Main);
			} else {
				AuthOption restartOption = AppModel.Auth.HasState()
					? AuthOption.AllowLoginWithState
					: AuthOption.ForceLogin;

				AppViewModel.Login.RequestRestart(LoginParams.With(restartOption));
			}
		}

		/// <summary>
		/// Ends the Facebook, Viber and advertising sessions, then builds NewGame params with
		/// ForceLogin for the chosen cluster.
		/// </summary>
		private void LoginWithNewUser(int clusterId) {
			AppViewModel.Facebook.Logout();
			AppViewModel.Viber.Logout();
			AppModel.Advertising.Logout();

			LoginWithNewUserEnding(LoginParams.NewGame(AuthOption.ForceLogin, clusterId));
		}

		/// <summary>
		/// Subclasses can override how a new-game login completes. The default closes all popups
		/// and restarts with the given params.
		/// </summary>
		protected virtual void LoginWithNewUserEnding(LoginParams loginParams) {
			AppViewModel.Popups.CloseAllPopups();
			AppViewModel.RestartAndContinue(loginParams);
		}

		private static void LoginWithFacebook() {
			AppViewModel.Login.RequestRestart(LoginParams.Facebook());
		}

		private static void LoginWithViber() {
			AppViewModel.Login.RequestRestart(LoginParams.Viber());
		}

		private string GetEmail() {
			if (this.CurrentState != null && this.CurrentState.Email != null) {
				return this.CurrentState.Email;
			}

			return string.Empty;
		}

		/// <summary>
		/// Returns the hash only when the state also carries a non-null Email. Otherwise it returns
		/// an empty string, so Set leaves Password empty.
		/// </summary>
		private string GetPasswordHash() {
			if (this.CurrentState != null && this.CurrentState.Email != null) {
				return this.CurrentState.PasswordHash;
			}

			return string.Empty;
		}

		/// <summary>
		/// A null block leaves every continue-user property unchanged.
		/// </summary>
		private void LoadUserNote(ClusterBlock block) {
			if (block == null) {
				return;
			}

			if (block.NonGuest != null) {
				this.ContinueBlockUserHasFacebook.Set(block.NonGuest.FacebookCredentials != null);
				this.ContinueBlockUserHasBraredexId.Set(block.NonGuest.GlobalCredentials != null);

				// The Viber flag is set only when Viber is available, so otherwise it keeps its
				// previous value.
				if (AppViewModel.Viber.IsAvailable) {
					this.ContinueBlockUserHasViber.Set(block.NonGuest.ViberCredentials != null);
				}
			}

			var deviceUser = block.GetUserByPriority();
			// Notes are requested for the block's highest-priority user, on the block's own
			// cluster. The request ignores the current user session and shows no error popup.
			var getNoteCmd = new UserGetNotesCmd(new[] {AuthManager.CreateSocialId(deviceUser.Credentials.Id)}, false);

			getNoteCmd.SetCluster(block.Cluster.Id).IgnoreUserSession().DisableErrorPopup()
				.IfStarting(
					delegate(IGameCmd cmd) {
						this.IsContinueBlockUserInLoading.Set(true);
					})
				.IfOk(
					delegate(IGameCmd cmd) {
						UserNote targetUserNote = null;

						var userNotesCmd = (UserGetNotesCmd)cmd;
						var response = userNotesCmd.Response.Dto;
						if (response != null && response.Notes != null) {
							// Only the first returned note is used. A missing response or note
							// list passes null to ContinueBlockUser.
							targetUserNote = response.Notes.FirstOrDefault();
						}

						this.ContinueBlockUser.SetStatic(targetUserNote, block.Cluster.Id);
					})
				.IfError(
					delegate {
						this.IsUserLoadingFailed.Set(true);
					})
				.IfFinished(
					delegate {
						this.IsContinueBlockUserInLoading.Set(false);
					})
				.Execute();
		}

		private void OnNewGameClusterSelected(GameCluster cluster) {
			// If the cluster already holds a guest account, the user must confirm with Yes before
			// a new game replaces it. No does nothing.
			if (AppModel.Auth.HasGuest(cluster.Id)) {
				string message = Localizer.Instance.Localize("forms-login-hasGuestAccountWarning");
				ButtonColor choiceColor = ButtonColor.Red;

				AppViewModel.Dialogs.OpenMessageBox(
					message, 
					DialogResult.Yes | DialogResult.No,
					false,
					delegate(DialogResult result) {
						if (result == DialogResult.Yes) {
							this.LoginWithNewUser(cluster.Id);
						}
					}, 
					buttonColor : choiceColor);
			} else {
				this.LoginWithNewUser(cluster.Id);
			}
		}

		private void OnContinueClusterSelected(GameCluster cluster) {
			AppViewModel.Login.RequestRestart(LoginParams.Cluster(cluster.Id));
		}
		
		/// <summary>
		/// Filled by whoever opens the popup. Email and PasswordHash prefill the form, and
		/// BraredexIdMode opens straight into the LoginWithPlId view and changes what Back does.
		/// </summary>
		public class State {
			public bool BraredexIdMode;
			public string Email;
			public string PasswordHash;
		}

		public enum Mode {
			Main,
			LoginWithPlId
		}
	}
}
