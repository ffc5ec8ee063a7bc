/*
 * A list row for one known user: the constructor binds the note display to the given user id and
 * keeps that id, and opening the dialog passes the same id to the mail dialog form as its starting
 * state.
 */
using Assets.Model;
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Messages;
using Assets.Model.Gameplay.Messages.Data;
using Assets.Model.Gameplay.Misc;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Forms.MailDialog;
using Assets.ViewModel.Popups;
using Assets.ViewModel.Base;

namespace Assets.ViewModel.Forms.MailFriends
{
    public class FriendsListItem : SimpleContext
    {
        public readonly UserNoteContext UserNote = new UserNoteContext();
        private readonly long _userId;

        public FriendsListItem(long userId)
        {
            UserNote.Set(userId);
            _userId = userId;
        }

        public void OpenDialogWithIndex()
        {
            // Each call opens the mail dialog form with a new state that holds only this row's
            // user id.
            AppViewModel.Forms.Open(FormType.MailDialogForm, new MailDialogContext.State { UserId = _userId });
        }
    }
}
