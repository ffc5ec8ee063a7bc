/*
 * View-model for a conversation with one user, picked through the form's state. On enable it
 * clears the message list and, if a user id was given, loads that dialog under an edit context,
 * which also marks it read. Refresh only appends messages beyond those already shown.
 * Black-listing the user and deleting the dialog both wait for a confirmation box, and sending
 * builds a message from the current user to the target.
 */
using System.Linq;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Messages.Commands;
using Assets.Model.Gameplay.Messages.Data;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Popups;
using Message = Assets.Model.Gameplay.Messages.Data.Message;

namespace Assets.ViewModel.Forms.MailDialog
{
    public class MailDialogContext : FormContext<MailDialogContext.State>
    {
        public class State
        {
            /// <summary>
            /// -1 means no user was chosen, and OnEnabled then leaves the list empty; id 0 sets
            /// TargetUserIsLapidus and the last flag of each row.
            /// </summary>
            public long UserId = -1;
        }

        public readonly Collection<MessageListItem> DialogMessages = new Collection<MessageListItem>();

        public readonly UserNoteContext TargetUser = new UserNoteContext();

        public readonly StringProperty TextMessageToSend = new StringProperty();

        public readonly BoolProperty TargetUserIsLapidus = new BoolProperty();

        protected override void Initialize(UserReadContext user)
        {
            TitleText.SetLocalizedValue("forms-MailClient-mailDialogTitle");
        }

        protected override void OnEnabled()
        {
            // Cleared first so rows from an earlier dialog do not remain when the form is reopened
            // with no user or with another one.
            DialogMessages.Set(null);
            if (CurrentState.UserId == -1) return;
            using (var user = AppModel.EditUser())
            {
                FillDialogMessages(user, CurrentState.UserId);
            }
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Messages.OnMessagesChanged);
        }

        protected override void Refresh(UserReadContext user)
        {
            SetMessages(user);
        }

        private void SetMessages(UserReadContext user)
        {
            if(TargetUser == null) return;
            var dialog = user.Messages.Dialogs.FirstOrDefault(x => x.UserId == TargetUser.UserId);
            if (dialog == null) return;
            // Appends every message the model holds beyond those already shown.
            if (dialog.Messages.Count <= DialogMessages.Count) return;
            // Matching is by count, not by id, so this relies on new messages arriving at the end:
            // with 7 in the model and 5 shown, Skip(5) adds the last two.
            foreach (var message in dialog.Messages.Skip(DialogMessages.Count).ToList())
            {
                // Unlike FillDialogMessages, the last flag is always false here, and ownership is
                // checked against this context's user id.
                DialogMessages.Add(new MessageListItem(message, message.Body.UserIdFrom == user.Id && message.Body.UserIdFrom != null, message.Body.AllianceId, false));
            }
        }

        private void FillDialogMessages(UserEditContext user, long userId)
        {
            TargetUser.Set(userId);
            TextMessageToSend.Set(string.Empty);
            TargetUserIsLapidus.Set(userId == 0);
            // Marking as read needs the edit context, which is why OnEnabled opens EditUser
            // instead of a read context.
            user.Messages.MarkDialogAsRead(userId);
            var dialog = user.Messages.Dialogs.FirstOrDefault(d => d.UserId == userId);
            // A missing dialog sets the collection to null. A message counts as the user's own
            // only when its sender is non-null and equals the current user id.
            DialogMessages.Set(dialog == null ? null : dialog.Messages, m => new MessageListItem(m, m.Body.UserIdFrom == AppModel.UserId && m.Body.UserIdFrom != null, m.Body.AllianceId, userId == 0));
        }

        public void AddTargetUserToBlackList()
        {
            if (TargetUser == null) return;
            AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-mailForm-puUserToBlackListPopupMessage", TargetUser.SectorName.Value),
                DialogResult.Ok | DialogResult.Cancel, true,
                result =>
                {
                    if (result == DialogResult.Ok)
                    {
                        // Runs only after Ok; the form goes back only when the command reports
                        // success.
                        new MessageBlackListAddCmd(TargetUser.UserId).IfOk(sender => AppViewModel.Forms.OpenPrevious()).Execute();
                    }
                }, null);
        }

        public void DeleteDialogWithTargetUser()
        {
            if (TargetUser == null) return;
            AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-mailForm-deleteDialogPopupMessage", TargetUser.SectorName.Value),
                DialogResult.Ok | DialogResult.Cancel, true,
                result =>
                    {
                        if (result != DialogResult.Ok)
                        {
                            return;
                        }
                        using (var user = AppModel.EditUser())
                        {
                            // The dialog is removed inside the edit context, and the form goes
                            // back after that context is disposed.
                            user.Messages.RemoveDialog(TargetUser.UserId);
                        }
                        AppViewModel.Forms.OpenPrevious();
                    }, null);
        }

        public void SendMessegeToTargetUser()
        {
            // Empty text or a missing target returns without sending anything.
            if (TextMessageToSend == null || string.IsNullOrEmpty(TextMessageToSend) || TargetUser == null) return;
            // The trimmed text is written back, so input of only spaces becomes empty and stops at
            // the next check.
            TextMessageToSend.Set(TextMessageToSend.Value.Trim());
            if (string.IsNullOrEmpty(TextMessageToSend.Value))
            {
                return;
            }
            var message = new Message();
            using (var reader = AppModel.ReadUser())
            {
                // Header id and revision come from the current user, read under a read context
                // that is closed before the command runs.
                message.Header = new MessageHeader { Id = reader.Id, Revision = reader.Revision };
                message.Body = new MessageBody {TypeId = MessageTypeId.UserMessage, Text = TextMessageToSend.Value, Time = System.DateTime.Now, UserIdFrom = reader.Id, UserIdTo = TargetUser.UserId};
            }
            // The input box is cleared as soon as the command starts, not after it succeeds.
            new MessageSendCmd(message).IfStarting(result =>
                {
                    TextMessageToSend.Set(string.Empty);
                }).Execute();
        }
    }
}
