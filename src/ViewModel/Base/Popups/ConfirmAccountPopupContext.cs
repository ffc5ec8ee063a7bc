/*
 * Drives a popup that asks the player to confirm linking a Facebook or Viber account, showing a
 * localized title, confirmation text and a user note. When the popup is set up, Set picks the
 * strings for the account type and fills the note from the state, from UserNotes, or from a server
 * request. OnConnect either links CurrentState.KnownSocialId to the current account through a
 * connect command, or asks login to restart with that network's login parameters. The _needLogout
 * flag is reset on each enable and decides whether disabling the popup logs out of the social
 * network. Only a successful connect or a restart request clears it.
 */
namespace Assets.ViewModel.Base.Popups
{
    #region Usings

    using System.Collections.Generic;
    using Assets.Model;
    using Assets.Model.Common.Localization;
    using Assets.Model.Base.Common.SocialInteraction.Facebook.Commands;
    using Assets.Model.Base.Common.SocialInteraction.Viber.Commands;
    using Assets.Model.Gameplay.Users.Notes;
    using Assets.ViewModel.Base.Common.Contextes;
    using Assets.ViewModel.Common.Contextes;
    using Assets.ViewModel.Base.Common.Contextes.Core;
    using Assets.ViewModel.Common.Contextes.Core;
    using Assets.ViewModel.Base.Common.Login;
    using Assets.ViewModel.Base.Controls;
    using Assets.ViewModel.Controls;
    using Assets.Model.Gameplay.Login;
    using Assets.ViewModel.Popups;
    using static Assets.Model.AppModel;

    #endregion

    /// <summary>
    /// Contextual information about the account confirmation popup.
    /// </summary>
    public class ConfirmAccountPopupContext : PopupContext<ConfirmAccountPopupContext.State>
    {
        /// <summary>
        /// Selects the strings, connect command, logout target and login parameters; any other
        /// value falls to default branches that do nothing, or return null in Explicit.
        /// </summary>
        public enum AccountType
        {
            Facebook,
            Viber
        }
        /// <summary>
        /// A non-null KnownSocialId means OnConnect links that id to the current account rather
        /// than restarting login; SocialUserId is used only to look up the note.
        /// </summary>
        public class State
        {
            public string SocialUserId;
            public UserNote UserNote;
            public string KnownSocialId;
            public bool AllowShowProfile;
            public AccountType Type;
        }

        #region Fields

        public readonly UserNoteContext UserNote = new UserNoteContext();
        public readonly StringProperty PopupTitle = new StringProperty();
        public readonly StringProperty ConfirmationText = new StringProperty();
        /// <summary>
        /// While true, OnDisabled logs out of the network for CurrentState.Type; it starts true and
        /// is set back to true in OnEnabled.
        /// </summary>
        private bool _needLogout = true;

#endregion Fields

        #region Implementation of PopupContext

        protected override void Set()
        {
            // A null cluster id is passed on as 0 when the note is set.
            int? clusterId = Auth.GetCurrentClusterId();
            // A note supplied in the state wins; otherwise the locally known note for SocialUserId
            // is used.
            var userNote = CurrentState.UserNote ?? UserNotes.GetBySocialId(CurrentState.SocialUserId);
            switch(CurrentState.Type)
            {
                case AccountType.Facebook:
                    PopupTitle.SetLocalizedValue("popups-FBConnection-title");
                    ConfirmationText.SetLocalizedValue("popups-FBConnection-confirmation");
                break;
                case AccountType.Viber:
                    PopupTitle.SetLocalizedValue("popups-viberConnection-title");
                    ConfirmationText.SetLocalizedValue("popups-viberConnection-confirmation");
                break;
                default:
                break;
            }
            if(userNote != null)
            {
                UserNote.SetStatic(userNote, clusterId ?? 0);
            }
            else
            {
                // No note was found, so notes for this single social id are requested and the note
                // is filled only if the command succeeds; on failure UserNote is left unset.
                var socialIds = new List<string> { CurrentState.SocialUserId };
                var cmd = new UserGetNotesCmd(socialIds, true);
                cmd
                .IfOk(iCmd =>
                {
                    var obtainNotesCmd = (UserGetNotesCmd)iCmd;
                    var notesDto = obtainNotesCmd.Response.Dto;
                    UserNote note = null;
                    if((notesDto != null) && (notesDto.Notes != null))
                    {
                        // Find yields null when no note matches, so SetStatic can receive a null
                        // note here.
                        note = notesDto.Notes
                            .Find(n => n.SocialId == CurrentState.SocialUserId);
                    }
                    UserNote.SetStatic(note, clusterId ?? 0);
                })
                .Execute();
            }
        }

        protected override void OnEnabled()
        {
            // Each showing starts out logging out on close until a connect or restart clears the
            // flag.
            _needLogout = true;
        }

        protected override void OnDisabled()
        {
            // For example, dismissing the popup without connecting leaves the flag true and signs
            // out of the social network.
            if(_needLogout)
            {
                Logout();
            }
        }

        #endregion Implementation of PopupContext


        public void OnConnect()
        {
            // A known id means the social login already resolved to an id that can be attached to
            // the current account; otherwise login restarts as that social account.
            if(CurrentState.KnownSocialId != null)
            {
                ConnectCurrentAccount();
            }
            else
            {
                // Cleared first so that disabling this popup during the restart does not log out
                // of the network being logged into.
                _needLogout = false;
                int? clusterId = Auth.GetCurrentClusterId();
                // Explicit returns null for an account type it does not list.
                AppViewModel.Login.RequestRestart(Explicit(clusterId));
            }
        }

        public override void ClosePopup()
        {
            // Logs out regardless of _needLogout before closing.
            Logout();
            base.ClosePopup();
        }


        private void ConnectCurrentAccountToFacebook()
        {
            var connectFacebookCmd = new ConnectFacebookCmd(CurrentState.KnownSocialId, CurrentState.AllowShowProfile);
            // Close(false) runs through IfFinished, after either outcome.
            connectFacebookCmd
                .IfOk(cmd =>
                {
                    var facebookCmd = (ConnectFacebookCmd)cmd;
                    // A null Error in the response DTO means the link succeeded; a non-null one
                    // shows the error message and logs out of Facebook.
                    ConnectFacebookCmd.ConnectFbAccountError error = facebookCmd.Dto.Error;
                    if(error == null)
                    {
                        // Clearing the flag keeps the Facebook session when the popup closes after
                        // a successful link.
                        _needLogout = false;
                        // Runs with no callbacks attached; its result is not awaited before the
                        // message box opens.
                        var refreshFacebookCmd = new UpdateFacebookAccountCmd();
                        refreshFacebookCmd.Execute();
                        AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-settings-profile-facebookConnected"), DialogResult.Ok, true, buttonColor: ButtonColor.Red);
                    }
                    else
                    {
                        AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-settings-profile-facebookConnectError"), DialogResult.Ok, true, buttonColor: ButtonColor.Red);
                        AppViewModel.Facebook.Logout();
                    }
                })
                .IfError(cmd =>
                {
                    // A failed command logs out of Facebook without showing a message.
                    AppViewModel.Facebook.Logout();
                })
                .IfFinished(cmd => Close(false))
                .Execute();
        }

        private void ConnectCurrentAccountToViber()
        {
            // Follows the same success, error and close flow as the Facebook connect.
            var connectToViberCmd = new ConnectToViberCmd(CurrentState.KnownSocialId, CurrentState.AllowShowProfile);
            connectToViberCmd
                .IfOk(cmd =>
                {
                    var viberCmd = (ConnectToViberCmd)cmd;
                    ConnectToViberCmd.ConnectViberAccountError error = viberCmd.Dto.Error;
                    if(error == null)
                    {
                        _needLogout = false;
                        // Signals Viber login through the queued event instead of a refresh
                        // command.
                        AppViewModel.Viber.LoggedInEvent.Enqueue();
                        AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-settings-profile-viberConnected"), DialogResult.Ok, true, buttonColor: ButtonColor.Red);
                    }
                    else
                    {
                        AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-settings-profile-viberConnectError"), DialogResult.Ok, true, buttonColor: ButtonColor.Red);
                        AppViewModel.Viber.Logout();
                    }
                })
                .IfError(cmd =>
                {
                    // A failed command logs out of Viber without showing a message.
                    AppViewModel.Viber.Logout();
                })
                .IfFinished(cmd => Close(false))
                .Execute();
        }

        /// <summary>
        /// Ignores _needLogout; callers decide whether logout is wanted.
        /// </summary>
        private void Logout()
        {
            switch(CurrentState.Type)
            {
                case AccountType.Facebook:
                    AppViewModel.Facebook.Logout();
                break;
                case AccountType.Viber:
                    AppViewModel.Viber.Logout();
                break;
                default:
                break;
            }
        }

        /// <summary>
        /// Maps the account type to login parameters carrying the cluster id.
        /// </summary>
        private LoginParams Explicit(int? clusterId)
        {
            switch(CurrentState.Type)
            {
                case AccountType.Facebook:
                    return LoginParams.Facebook(clusterId);

                case AccountType.Viber:
                    return LoginParams.Viber(clusterId);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Dispatches to the connect routine for CurrentState.Type; other values do nothing, so the
        /// popup stays open.
        /// </summary>
        private void ConnectCurrentAccount()
        {
            switch(CurrentState.Type)
            {
                case AccountType.Facebook:
                    ConnectCurrentAccountToFacebook();
                break;
                case AccountType.Viber:
                    ConnectCurrentAccountToViber();
                break;
                default:
                break;
            }
        }
    }
}
