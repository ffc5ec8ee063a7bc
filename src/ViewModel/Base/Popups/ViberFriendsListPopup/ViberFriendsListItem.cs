/*
 * One row of the Viber friends list: it shows a friend's name and whether an invitation can be
 * sent now, and sends that invitation. Set must run before OnInvite, which uses the note and
 * callback stored by Set. OnInvite hands AppViewModel.Viber.TryInviteFriend a continuation that
 * runs AddViberInvitationCmd with the UI blocked. On OK that command shows a success message and
 * calls the stored callback.
 */
using System;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Common.Errors;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Common.SocialInteraction.Viber;
using Assets.Model.Base.Common.SocialInteraction.Viber.Commands;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Common.Navigation;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Popups;

namespace Assets.ViewModel.Base.Popups.ViberFriendsListPopup
{
    public class ViberFriendsListItem : SimpleContext
    {
        /// <summary>
        /// Note stored by Set; OnInvite takes the friend id from it.
        /// </summary>
        private ViberNote _useNote;
        private Action _succeedInvitationCallback;

        public readonly StringProperty Name = new StringProperty();
        public readonly BoolProperty CanSendingInvite = new BoolProperty();

        public ViberFriendsListItem(){}

        public void Set(ViberNote note, Action callback, UserReadContext user)
        {
            _succeedInvitationCallback = callback;
            _useNote = note;
            Name.Set(note.Name);
            // Inviting is allowed when there is no next-invitation time or it is strictly earlier
            // than the user's normalized time; an equal time still blocks it.
            CanSendingInvite.Set(note.NextInvitationAvaliable == null || note.NextInvitationAvaliable.Value < user.Normalization.Time);
        }

        public void OnInvite()
        {
            // The invitation command is sent only if TryInviteFriend invokes this continuation.
            AppViewModel.Viber.TryInviteFriend(_useNote, () =>
            {
                // The waiting view is blocked when the command starts and unblocked in IfFinished.
                new AddViberInvitationCmd(_useNote.Id)
                    .IfStarting(cmd => AppViewModel.WaitingView.SetWaitingView(UserEditState.Blocked))
                    .IfOk(cmd =>
                    {
                        AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("controls-viberFriendItem-inviteSuccess"), DialogResult.Ok, true, null, null, null, false, ButtonColor.Red);
                        // The callback is optional; the friends list popup passes its
                        // OnSuccessInvite here.
                        if (_succeedInvitationCallback != null)
                        {
                            _succeedInvitationCallback();
                        }
                    })
                    .IfFinished(cmd => AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked))
                    .Execute();
            });
        }
    }
}
