/*
 * Connects the view layer to Facebook login, permissions and account binding. Inited turns true
 * once the init command's subscription fires. CheckFBPermissions guards features that need the
 * user_friends grant. LoginAndConnect blocks the UI and runs a combined login-and-bind command.
 * Its result goes to LoginCallback, or to Rebound when the Facebook account is already bound to
 * another user. Rebound offers an account-selection popup, and the chosen account moves on to a
 * confirmation popup.
 */
namespace Assets.ViewModel.Base.Common
{
	using System;
	using System.Collections.Generic;
	using System.Reflection;
	using Dependencies.Logging;
	using Model.Base;
	using Assets.Model;
	using Model.Common.Events;
	using Model.Common.Localization;
	using Model.Base.Common.SocialInteraction.Facebook.Commands;
	using Model.Base.Gameplay.Login;
	using Assets.Model.Gameplay.Login;
	using Model.Network.GameServer;
	using Assets.Model.Network.GameServer;
	using ViewModel.Base.Common.Navigation;
	using Assets.ViewModel.Common.Navigation;
	using ViewModel.Base.Popups;
	using Assets.ViewModel.Popups;
	using ViewModel.Base.Common.Contextes;
	using Assets.ViewModel.Common.Contextes;
	using ViewModel.Base.Common.Contextes.Core;
	using Assets.ViewModel.Common.Contextes.Core;
	using Assets.Model.Common.Logging;

	public sealed class FacebookHelper
	{
		/// <summary>
		/// Starts false and is set true from the InitFacebookCmd subscription made in the
		/// constructor.
		/// </summary>
		public readonly BoolProperty Inited = new BoolProperty(false);
		private bool _needShowPermissionsAlert = true;
		/// <summary>
		/// OptionId of the third option built in Rebound; OnReboundOptionSelected treats it as
		/// backing out.
		/// </summary>
		private const int Cancel = 2;
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public bool CanUse
		{
			get
			{
				return AppModel.Social.Facebook.CanUse;
			}
		}

		public bool IsConnected
		{
			get
			{
				// Without a current device user or stored Facebook credentials the answer is
				// false. A live Facebook session for a different user id also counts as not
				// connected.
				DeviceUser deviceUser = AppModel.Auth.GetCurrent();

				if (deviceUser == null || deviceUser.FacebookCredentials == null)
				{
					return false;
				}

				return AppModel.Social.Facebook.IsLoggedIn 
					&& deviceUser.FacebookCredentials.UserId == AppModel.Social.Facebook.UserId;
			}
		}

		public FacebookHelper()
		{
			InitFacebookCmd.Subscribe(() =>
				{
					Inited.Set(true);
				});
		}

		/// <summary>
		/// Returns true only when connected and user_friends is granted. Otherwise it returns false
		/// and may show dialogs that call callback once dismissed.
		/// </summary>
		public bool CheckFBPermissions(Action callback)
		{
			if(!AppViewModel.Facebook.IsConnected)
			{
				// Execution does not stop here, so the checks below still run after this message
				// is opened.
				AppViewModel.Dialogs.OpenMessageBox(
					Localizer.Instance.Localize("common-facebook-notLoggedIn"),
					DialogResult.Ok,
					true, 
					result => { callback(); });
			}
			
			if (AppViewModel.Facebook.IsConnected && AppModel.Social.Facebook.HasPermission("user_friends"))
			{
				return true;
			}

			// The flag starts true, so the first call that lacks permission shows the alert and
			// sets it false. Another alert appears only after a dialog callback has set the flag
			// back to true.
			if (_needShowPermissionsAlert)
			{
				AppViewModel.Dialogs.OpenMessageBox(
					Localizer.Instance.Localize("common-facebook-notEnoughPermissions"),
					DialogResult.Yes | DialogResult.No,
					false,
					result => {
						// The callback runs before the answer is checked, so it runs on No as well
						// as Yes.
						callback();
						_needShowPermissionsAlert = true;

						if (result != DialogResult.Yes)
						{
							return;
						}

						// Success alone does not prove the grant, so the permission is checked
						// again before friends are refreshed and the current form is closed.
						new RequestFacebookAdditionalPermissionsCmd(new[] { "user_friends" })
							.IfOk(cmd =>
							{
								if (AppModel.Social.Facebook.HasPermission("user_friends"))
								{
									AppModel.Social.Facebook.UpdateFriends();
									AppViewModel.Forms.Close();
								}
							})
							.IfError(cmd =>
							{
								AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("common-facebook-permissionNotGranted"),
									DialogResult.Ok,
									true);
							})
							.Execute();
					});
			}

			_needShowPermissionsAlert = false;
			return false;
		}

		/// <summary>
		/// Both callbacks are optional. On error, a non-empty string in cmd.Dto is shown first, and
		/// onError runs after that box is dismissed.
		/// </summary>
		public void Login(Action onSuccess = null, Action onError = null)
		{
			new FacebookLoginCmd(new[] { "public_profile", "user_friends", "email" })
				.IfOk(cmd =>
				{
					AppModel.Advertising.ReportFacebookLogin();

					if (onSuccess != null)
					{
						onSuccess();
					}
				})
				.IfError(cmd =>
				{
					if (!string.IsNullOrEmpty(cmd.Dto))
					{
						AppViewModel.Dialogs.OpenMessageBox(cmd.Dto, DialogResult.Ok, false,
							result => {
								if (onError != null)
								{
									onError();
								}
							});
					}
					else if (onError != null)
					{
						onError();
					}
				})
				.Execute();
		}

		public void LoginAndConnect()
		{
			// Stays blocked until LoginCallback or Rebound unblocks it.
			AppViewModel.WaitingView.SetWaitingView(UserEditState.Blocked);

			new LoginAndConnectFacebookCmd()
				.IfOk(cmd =>
				{
					var loginAndConnectFacebookCmd = (LoginAndConnectFacebookCmd)cmd;

					// Binding to the same id counts as success without a message; any other OK
					// result shows the connected notice.
					if (loginAndConnectFacebookCmd.Result == LoginAndConnectFacebookCmd.ResultType.AlreadyBoundToThisId)
					{
						LoginCallback(true, null);
					}
					else
					{
						LoginCallback(true, Localizer.Instance.Localize("forms-settings-profile-facebookConnected"));
					}
				})
				.IfError(cmd =>
				{
					var loginAndConnectFacebookCmd = (LoginAndConnectFacebookCmd)cmd;

					// Other-account binding and cancellation fail with a message; a connection
					// error fails silently. NeedsToRebound hands the error details to the account
					// chooser.
					switch (loginAndConnectFacebookCmd.Result)
					{
						case LoginAndConnectFacebookCmd.ResultType.AlreadyBoundToAnotherId:
							LoginCallback(false, Localizer.Instance.Localize("forms-settings-profile-accountBoundToOtherFacebook"));
							break;
						case LoginAndConnectFacebookCmd.ResultType.ConnectionError:
							LoginCallback(false, null);
							break;
						case LoginAndConnectFacebookCmd.ResultType.CanceledRequest:
							LoginCallback(false, loginAndConnectFacebookCmd.Message);
							break;
						case LoginAndConnectFacebookCmd.ResultType.NeedsToRebound:
							Rebound(loginAndConnectFacebookCmd.ConnectionError);
							break;
					}
				})
				.Execute();
		}

		public void Logout()
		{
			new FacebookLogoutCmd().Execute();
		}

		/// <summary>
		/// Always unblocks the UI and shows a non-empty message. Only on success does it refresh
		/// the account and report the Facebook login.
		/// </summary>
		private void LoginCallback(bool success, string message)
		{
			AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked);

			if (!string.IsNullOrEmpty(message))
			{
				AppViewModel.Dialogs.OpenMessageBox(message, DialogResult.Ok, true);
			}

			if (success)
			{
				new UpdateFacebookAccountCmd().Execute();
				AppModel.Advertising.ReportFacebookLogin();
			}
		}

		private void Rebound(ConnectFacebookCmd.ConnectFbAccountError error)
		{
			// Unblocking comes first, so the early returns below do not leave the UI blocked.
			AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked);

			int? clusterId = AppModel.Auth.GetCurrentClusterId();
			if (clusterId == null)
			{
				Log.Error("FacebookHelper.Rebound() Error: ClusterId is null");
				return;
			}

			DeviceUser currentUser = AppModel.Auth.GetCurrent();
			if (currentUser == null || currentUser.Credentials == null)
			{
				Log.ErrorFormat("FacebookHelper.Rebound() Error: {0}", 
					currentUser != null ? "currentUser.Credentials is null" : "currentUser is null");
				return;
			}

			// The first option describes the current user, with account flags taken from which
			// credentials exist. The second describes the user already bound to this Facebook
			// account, so its Facebook flag is fixed true. The third is Cancel.
			AskQuestionParams questionParams = new AskQuestionParams
			{
				SelectAccountData = new AskQuestionSelectAccount
				{
					ClusterId = clusterId.Value,
					Title = Localizer.Instance.Localize("popups-FBConnection-title"),
					Description = Localizer.Instance.Localize("popups-FBConnection-attentionText")
				},
				Options = new List<QuestionOption>
				{ 
					new QuestionOption
					{
						SelectAccountData = new QuestionOptionSelectAccount
						{
							UserId = currentUser.Credentials.Id,
							GlobalAccount = currentUser.GlobalCredentials != null,
							FacebookAccount = currentUser.FacebookCredentials != null,
							ViberAccount = currentUser.ViberCredentials != null
						}
					},
					new QuestionOption
					{
						SelectAccountData = new QuestionOptionSelectAccount
						{
							UserId = error.UserId,
							GlobalAccount = error.BoundToGlobalId,
							ViberAccount = error.BoundToViber,
							FacebookAccount = true
						}
					},
					new QuestionOption
					{
						OptionId = Cancel,
						TextData = new QuesionOptionText
						{
							Text = Localizer.Instance.Localize("global-app_cancel")
						}
					}
				}
			};

			// Because of the &&, SocialUser is read only when the incognito toggle is shown.
			bool incognitoModeVisible = AppModel.Settings != null && AppModel.Settings.Features != null;

			AppViewModel.Popups.Open(
				PopupType.AccountSelectionPopup,
				new AccountSelectionContext.State
				{
					ClusterId = clusterId.Value,
					QuestionParams = questionParams,
					OnOptionSelected = (option, allowShowProfile) => 
						OnReboundOptionSelected(option, currentUser.Credentials.Id, error.UserId, allowShowProfile),
					ShowIncognitoMode = incognitoModeVisible,
					IncognitoModeEnabled = incognitoModeVisible && AppModel.Settings.SocialUser.Data.IncognitoMode 
				});
		}

		/// <summary>
		/// KnownSocialId is filled only when the current user is chosen. With thisUserId 10 and
		/// otherUserId 20, choosing 10 gives SocialUserId for 10 and KnownSocialId for 20. Choosing
		/// 20 gives SocialUserId for 20 and a null KnownSocialId.
		/// </summary>
		private void OnReboundOptionSelected(QuestionOption option, long thisUserId, long otherUserId, bool allowShowProfile)
		{
			if (option == null || option.OptionId == Cancel)
			{
				return;
			}

			long userId = option.SelectAccountData.UserId;

			AppViewModel.Popups.Open(
				PopupType.ConfirmAccount,
				new ConfirmAccountPopupContext.State
				{
					Type = ConfirmAccountPopupContext.AccountType.Facebook,
					SocialUserId = AuthManager.CreateSocialId(option.SelectAccountData.UserId),
					KnownSocialId = userId != thisUserId ? null : AuthManager.CreateSocialId(otherUserId),
					AllowShowProfile = allowShowProfile
				});
		}
	}
}
