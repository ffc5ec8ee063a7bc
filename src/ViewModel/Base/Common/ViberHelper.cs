/*
 * Wraps the Viber social model for view code: it keeps a lazily built logged-in flag and change
 * event, runs a plain login and a login that also binds the account, and shows invitation alerts.
 * Both login methods start from the Viber model's Login callback. In the binding path, once the
 * waiting view is blocked, every branch ends in LoginCallback, or in Rebound when the server's
 * bind reply carries an error. Rebound then leads to an account-selection popup and a confirmation
 * popup. The property getters and the login and logout methods call Init first, so the fields
 * exist before use.
 */
using System.Reflection;
using Assets.Dependencies.Logging;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Common.Events;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay.Login;
using Assets.Model.Gameplay.Login;
using Assets.Model.Base.Common.SocialInteraction.Viber;
using Assets.Model.Base.Common.SocialInteraction.Viber.Commands;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Common.Navigation;
using Assets.ViewModel.Base.Popups;
using Assets.ViewModel.Popups;
using System;
using System.Collections.Generic;
using Assets.Model.Common.Logging;


namespace Assets.ViewModel.Base.Common
{
    public class ViberHelper
    {
        /// <summary>
        /// Option id given to the cancel entry of the Rebound question; OnReboundOptionSelected
        /// treats a choice with this id as a dismissal.
        /// </summary>
        private const int Cancel = 2;
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private BoolProperty _inited;
        /// <summary>
        /// Cached login state, seeded from the model and then set by the login, logout, Rebound and
        /// LoginCallback paths.
        /// </summary>
        private BoolProperty _loggedIn;
        private EventNoExcept _event;

        public EventNoExcept LoggedInEvent
        {
            get
            {
                Init();
                return _event;
            }
        }

        public ReadProperty<bool> LoggedIn
        {
            get
            {
                Init();
                return _loggedIn;
            }
        }

        public bool IsAvailable { get { return Model.AppModel.Social.Viber.IsAvailableFeature; } }
        /// <summary>
        /// True only when the cached flag is set and the device user's stored Viber id equals the
        /// id of the signed-in Viber account. A missing user, missing credentials or missing
        /// account info all give false.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                var deviceUser = Model.AppModel.Auth.GetCurrent();
                if (deviceUser == null || deviceUser.ViberCredentials == null || Model.AppModel.Social.Viber.AccountInfo == null)
                {
                    return false;
                }

                return LoggedIn && deviceUser.ViberCredentials.UserId == Model.AppModel.Social.Viber.AccountInfo.Id;
            }
        }

        /// <summary>
        /// Each field is created only while it is still null, so repeat calls change nothing.
        /// _event is built first because wiring _loggedIn goes through the LoggedInEvent getter,
        /// which re-enters Init. That nested call finds both fields set and is the one that creates
        /// _inited and registers the PerformAfterInit callback, so the outer call skips that block.
        /// </summary>
        private void Init()
        {
            if (_event == null)
            {
                _event = new EventNoExcept("ViberHelper.LoggedIn");
            }

            if (_loggedIn == null)
            {
                _loggedIn = new BoolProperty(Model.AppModel.Social.Viber.IsLoggedIn);
                _loggedIn.OnChange += LoggedInEvent.Enqueue;
            }

            if (_inited == null)
            {
                _inited = new BoolProperty(false);

                // After the model initialises, IsLoggedIn is read again so the cached flag matches
                // the model's state from then on.
                Model.AppModel.Social.Viber.PerformAfterInit(
                    () =>
                        {
                            _inited.Set(true);
                            _loggedIn.Set(Model.AppModel.Social.Viber.IsLoggedIn);
                        });
            }
        }

        /// <summary>
        /// Signs in without binding the account. If Viber isn't installed, a localized error is
        /// shown and onError runs at once. Otherwise the result is stored in the cached flag. A
        /// failure with a message runs onError only after the message box closes, and a failure
        /// without one runs it straight away.
        /// </summary>
        public void Login(Action onSuccess = null, Action onError = null)
        {
            Init();
            if (!Model.AppModel.Social.Viber.IsInstalled)
            {
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("viber-error-notInstalled"), DialogResult.Ok, true,
                    null, null, null, false, ButtonColor.Red);

                if (onError != null)
                {
                    onError();
                }

                return;
            }

            Model.AppModel.Social.Viber.Login((success, error) =>
            {
                _loggedIn.Set(success);
                if (success)
                {
                    if (onSuccess != null)
                    {
                        onSuccess();
                    }
                }
                else if (!string.IsNullOrEmpty(error))
                {
                    AppViewModel.Dialogs.OpenMessageBox(error, DialogResult.Ok, false, result =>
                    {
                        if (onError != null)
                        {
                            onError();
                        }
                    }, null, null, false, ButtonColor.Red);
                }
                else if (onError != null)
                {
                    onError();
                }
            }, false);
        }

        /// <summary>
        /// Signs in and makes sure the Viber account is bound to the device user. The waiting view
        /// is blocked only after the install check, and every callback path reaches LoginCallback
        /// or Connect, and both of them unblock it. With no stored Viber id, Connect binds the
        /// account. A stored id that differs from the signed-in account fails with a localized
        /// message, and a matching id succeeds without a server call.
        /// </summary>
        public void LoginAndConnect()
        {
            Init();
            if (!Model.AppModel.Social.Viber.IsInstalled)
            {
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("viber-error-notInstalled"), DialogResult.Ok, true,
                    null, null, null, false, ButtonColor.Red);
                return;
            }

            AppViewModel.WaitingView.SetWaitingView(UserEditState.Blocked);
            Model.AppModel.Social.Viber.Login((success, error) =>
            {
                if (success)
                {
                    string currentUserId = null;
                    var deviceUser = Model.AppModel.Auth.GetCurrent();
                    if (deviceUser != null && deviceUser.ViberCredentials != null)
                    {
                        currentUserId = deviceUser.ViberCredentials.UserId;
                    }

                    if (string.IsNullOrEmpty(currentUserId))
                    {
                        Connect();
                    }
                    else if (!Model.AppModel.Social.Viber.AccountInfo.Id.Equals(currentUserId))
                    {
                        LoginCallback(false, Localizer.Instance.Localize("forms-settings-profile-accountBoundToOtherViber"));
                    }
                    else
                    {
                        LoginCallback(true, null);
                    }
                }
                else
                {
                    LoginCallback(false, error);
                }
            }, true);
        }

        /// <summary>
        /// Clearing the cached flag first raises LoggedInEvent through OnChange before the model
        /// logs out.
        /// </summary>
        public void Logout()
        {
            Init();
            _loggedIn.Set(false);
            Model.AppModel.Social.Viber.Logout();
        }

        /// <summary>
        /// Opens the invitation alert while the note's next invitation time is not yet before the
        /// user's normalized time, and callback is then skipped. Otherwise callback runs, including
        /// when no time is set. For example, a next time of 12:00 against a normalized time of
        /// 11:00 opens the alert, equal times also open it, and at 13:00 the callback runs.
        /// </summary>
        public void TryInviteFriend(ViberNote note, Action callback)
        {
            bool dontNeedToShow;
            using (var user = AppModel.ReadUser())
            {
                dontNeedToShow = !note.NextInvitationAvaliable.HasValue || note.NextInvitationAvaliable.Value < user.Normalization.Time;
            }

            if (!dontNeedToShow)
            {
                AppViewModel.Alerts.Open(PopupType.ViberInvitationAlert,
                    new ViberInvitationAlertPopupContext.State {UserNote = note});
                return;
            }

            if (callback != null)
            {
                callback();
            }
        }

        /// <summary>
        /// A reply whose Dto holds an Error goes to Rebound so the user can choose an account. A
        /// clean reply succeeds with a localized confirmation, and a failed command ends the flow
        /// with no message.
        /// </summary>
        private void Connect()
        {
            var cmd = new ConnectToViberCmd(null, true);
            cmd.IfOk(c =>
            {
                var result = ((ConnectToViberCmd)c).Dto;
                var error = result.Error;
                if (error != null)
                {
                    Rebound(error);
                }
                else
                {
                    LoginCallback(true, Localizer.Instance.Localize("forms-settings-profile-viberConnected"));
                }
            })
              .IfError(c =>
              {
                  LoginCallback(false, null);
              })
              .Execute();
        }

        /// <summary>
        /// The cached flag is set and the waiting view unblocked first so the popup can be used. A
        /// missing cluster id or missing credentials are logged and stop the method with no popup.
        /// The question offers the current user with its linked services, the account from error
        /// with Viber marked true, and a cancel entry.
        /// </summary>
        private void Rebound(ConnectToViberCmd.ConnectViberAccountError error)
        {
            _loggedIn.Set(true);
            AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked);
            var clusterId = Model.AppModel.Auth.GetCurrentClusterId();
            if (clusterId == null)
            {
                AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked);
                Log.Error("ViberHelper.Rebound() Error: ClusterId is null");
                return;
            }

            var currentUser = Model.AppModel.Auth.GetCurrent();
            if (currentUser == null || currentUser.Credentials == null)
            {
                AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked);
                Log.ErrorFormat("ViberHelper.Rebound() Error: {0}", currentUser != null ? "currentUser.Credentials is null" : "currentUser is null");
                return;
            }

            var questionParams = new AskQuestionParams
            {
                SelectAccountData = new AskQuestionSelectAccount
                {
                    ClusterId = clusterId.Value,
                    Title = Localizer.Instance.Localize("popups-viberConnection-title"),
                    Description = Localizer.Instance.Localize("popups-viberConnection-attentionText")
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
                            FacebookAccount = error.BoundToFacebookId,
                            ViberAccount = true,
                        }
                    },
                    new QuestionOption
                    {
                        OptionId = Cancel,
                        TextData = new QuesionOptionText {Text = Localizer.Instance.Localize("global-app_cancel")}
                    }
                }
            };

            AppViewModel.Popups.Open(PopupType.ViberAccountSelectionPopup, new AccountSelectionContext.State
            {
                QuestionParams = questionParams,
                OnOptionSelected = (o, b) => OnReboundOptionSelected(o, currentUser.Credentials.Id, error.UserId),
                ClusterId = clusterId.Value
            });
        }

        /// <summary>
        /// A null or cancel choice does nothing; otherwise a confirmation opens for the chosen id.
        /// With thisUserId 10 and otherUserId 20, picking 10 passes social ids for 10 and 20, and
        /// picking 20 passes 20 and null.
        /// </summary>
        private void OnReboundOptionSelected(QuestionOption option, long thisUserId, long otherUserId)
        {
            if (option == null || option.OptionId == Cancel)
            {
                return;
            }

            var selectedId = option.SelectAccountData.UserId;
            AppViewModel.Popups.Open(PopupType.ViberConfirmAccountPopup, new ConfirmAccountPopupContext.State
            {
                Type = ConfirmAccountPopupContext.AccountType.Viber,
                SocialUserId = AuthManager.CreateSocialId(option.SelectAccountData.UserId),
                KnownSocialId = selectedId != thisUserId ? null : AuthManager.CreateSocialId(otherUserId)
            });
        }

        /// <summary>
        /// Shared end of the binding flow. It stores the result, which raises LoggedInEvent when
        /// the value changes, and unblocks the waiting view. On success it lets the model process
        /// invites, and it shows a non-empty message for either outcome.
        /// </summary>
        private void LoginCallback(bool success, string message)
        {
            _loggedIn.Set(success);
            AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked);
            if (success)
            {
                Model.AppModel.Social.Viber.ProcessInvites();
            }

            if (!string.IsNullOrEmpty(message))
            {
                AppViewModel.Dialogs.OpenMessageBox(message, DialogResult.Ok, true, null, null, null, false, ButtonColor.Red);
            }
        }
    }
}
