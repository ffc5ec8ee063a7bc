/*
 * Binds one mail dialog to a list row: Set copies the last message text, the unread state and the
 * correspondent's id, which OpenDialogWithIndex later passes to the mail dialog form.
 */
namespace Assets.ViewModel.Forms.MailForm
{
    using Assets.Model;
    using Assets.Model.Gameplay;
    using Assets.Model.Gameplay.Messages.Data;
    using Assets.ViewModel.Common.Contextes;
    using Assets.ViewModel.Common.Contextes.Core;
    using Assets.ViewModel.Controls;
    using Assets.ViewModel.Forms.MailDialog;
using Assets.ViewModel.Base;

    public class DialogsListItem : SimpleContext, ISettableContext<MessageDialog>
    {
        public readonly StringProperty Message = new StringProperty();
        public readonly UserNoteContext UserNote = new UserNoteContext();
        public readonly BoolProperty HasUnreadMessages = new BoolProperty();
        public readonly BoolProperty IsOberon = new BoolProperty();
        private long _userId;

        public void OpenDialogWithIndex()
        {
            AppViewModel.Forms.Open(FormType.MailDialogForm, new MailDialogContext.State { UserId = this._userId });
        }

        public void Set(MessageDialog dialog)
        {
            // A correspondent id of 0 marks the dialog as Oberon.
            this.IsOberon.Set(dialog.UserId == 0L);
            this.UserNote.Set(dialog.UserId);
            this.UnreadCount = dialog.UnreadCount;
            // Reads the last message, so the dialog must hold at least one.
            this.Message.Set(dialog.Messages[dialog.Messages.Count - 1].Body.Text);
            this.HasUnreadMessages.Set(this.UnreadCount != 0);
            this._userId = dialog.UserId;
        }

        public int UnreadCount { get; private set; }
    }
}
