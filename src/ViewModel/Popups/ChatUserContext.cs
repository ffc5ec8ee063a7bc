/*
 * Shows a chat user's card, built from the user note cached in AppModel.UserNotes. The note may
 * not be loaded yet when the popup opens. In that case the popup subscribes to UserNotesChanged,
 * and Refresh keeps trying until a note appears. From there the user can reply, open a mail
 * dialog, or jump to the user's map sector after confirming.
 */
using System;

using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay.Users.Notes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Controls.MainScene.Map;
using Assets.ViewModel.Forms;
using Assets.ViewModel.Forms.MailDialog;

namespace Assets.ViewModel.Popups
{
    public class ChatUserContext : PopupContextRefreshable<ChatUserContext.State>
    {
        public class State
        {
            public long UserId;
            public string SectorName;
            public Action OnAnswer;
        }

        public readonly UserNoteContext UserNoteContext = new UserNoteContext();

        public readonly BoolProperty IsNoteLoaded = new BoolProperty();

        protected override void Set()
        {
            // A UserId of zero or below is rejected at once with ArgumentException.
            if (CurrentState.UserId <= 0)
                throw new ArgumentException("Invalid userId or userSegment");

            SetUserNote(AppModel.UserNotes[CurrentState.UserId]);

            // The sector name from State is applied only when UserNoteContext exposes a SectorName
            // property. Otherwise it is dropped.
            if(UserNoteContext.SectorName != null)
                UserNoteContext.SectorName.Set(CurrentState.SectorName);
        }

        protected override void Subscribe(Model.Gameplay.UserReadContext user)
        {
            Subscriber.Enable(AppModel.UserNotes.UserNotesChanged);
        }

        protected override void Refresh(Model.Gameplay.UserReadContext user)
        {
            // After the note has loaded once, later UserNotesChanged events do not reload it.
            if (CurrentState.UserId > 0 && !IsNoteLoaded.Value)
                SetUserNote(AppModel.UserNotes[CurrentState.UserId]);
        }

        private void SetUserNote(UserNote note)
        {
            // IsNoteLoaded stays false while the cache has no note, and UserNoteContext then keeps
            // whatever it held before.
            IsNoteLoaded.Set(note != null);

            if (note == null)
                return;

            UserNoteContext.Set(note.Id);
        }

        public void OnCloseClick()
        {
            CloseAlert();
        }

        public void OnAnswerClick()
        {
            // The popup closes first, and then the caller's OnAnswer runs, if one was given.
            CloseAlert();
            if (CurrentState.OnAnswer != null)
                CurrentState.OnAnswer();
        }

        public void OnWriteMessageClick()
        {
            CloseAlert();
            // The popup is closed before the mail form opens for the same UserId.
            AppViewModel.Forms.Open(FormType.MailDialogForm, new MailDialogContext.State { UserId = CurrentState.UserId });
        }

        public void OnGotoSectorClick()
        {
            // The note is read fresh from the cache. Without a note or a map position the click
            // does nothing and no dialog appears.
            var note = AppModel.UserNotes[CurrentState.UserId];
            if (note == null || note.MapPos == null)
                return;

            AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("controls-avatarPrefab-goToMapAlert"),
                                                DialogResult.Yes | DialogResult.No, true, r =>
                                                {
                                                    // Only Yes proceeds. It closes this popup and the
                                                    // open forms, then opens the map at the note's
                                                    // position in Normal mode.
                                                    if (r != DialogResult.Yes) return;
                                                    CloseAlert();
                                                    AppViewModel.Forms.Close();
                                                    AppViewModel.MainScene.OpenMap(note.MapPos, GlobalMapContext.GlobalMapStates.Normal);
                                                });
        }

        private void CloseAlert()
        {
                Close();
        }
    }
}
