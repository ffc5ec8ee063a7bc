/*
 * Force-login popup view and its context. On enable, the fields are filled from the stored
 * force-login config when force login is active and cleared otherwise. DoLogin checks the cluster
 * id, writes the fields into the config and restarts login only if the config reports the force
 * login as applied; otherwise it shows an error box.
 */
using Assets.Dependencies.Utility;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Login;
using Assets.ViewModel.Base.Popups;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel;

namespace Assets.Views.Base.Popups {
	public class ForceLoginPopup : Common.Popup<ForceLoginPopupContenxt> {
		public override PopupType Type {
			get { return PopupType.ForceLoginPopup; }
		}
	}

	public class ForceLoginPopupContenxt : PopupContext {
		public readonly StringProperty SocialId = new StringProperty();
		public readonly StringProperty Password = new StringProperty();
		public readonly BoolProperty PasswordIsMd5 = new BoolProperty();
		public readonly StringProperty AuthKey = new StringProperty();
		public readonly StringProperty Email = new StringProperty();
		public readonly StringProperty ClusterId = new StringProperty();

		protected override void OnEnabled() {
			// Clearing in the else branch stops values from an earlier opening from showing when
			// force login is off.
			if(AppViewModel.Config.ForceLoggedIn) {
				var config = AppViewModel.Config.ForceLoginConfig;
				SocialId.Set(config.SocialId);
				PasswordIsMd5.Set(config.PassIsMd5);
				Password.Set(config.Password);
				AuthKey.Set(config.AuthSecurityKey);
				Email.Set(config.Email);
				ClusterId.Set(config.ClusterId);
			} else {
				SocialId.Set(null);
				PasswordIsMd5.Set(false);
				Password.Set(null);
				AuthKey.Set(null);
				Email.Set(null);
				ClusterId.Set(null);
			}
		}

		public void DoLogin() {
			int clusterId;
			// Checked first, so a non-numeric cluster id returns before any config field is
			// written.
			if(!int.TryParse(ClusterId, out clusterId)) {
				AppViewModel.Dialogs.OpenMessageBox("Failed to force login: invalid clusterId");
				return;
			}

			var copy = AppViewModel.Config.ForceLoginConfig;
			copy.SocialId = SocialId;
			copy.PassIsMd5 = PasswordIsMd5;
			copy.Password = Password;
			copy.AuthSecurityKey = AuthKey;
			copy.Email = Email;
			copy.ClusterId = clusterId;

			if(AppViewModel.Config.ApplyForceLoginIfRequired()) {
				// Falls back to default login parameters when the config yields none.
				var loginParams = copy.TryGetLoginParams() ?? LoginParams.Default();
				AppViewModel.Login.RequestRestart(loginParams);
			} else {
				AppViewModel.Dialogs.OpenMessageBox("Failed to force login: invalid input data");
			}
		}
		
		public void InvertIsMd5() {
			// Flips the MD5 flag that DoLogin later copies into the config.
			PasswordIsMd5.Set(!PasswordIsMd5.Value);
		}
	}
}
