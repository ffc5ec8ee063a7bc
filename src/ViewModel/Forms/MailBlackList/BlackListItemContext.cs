/*
 * View-model for one row of the mail black list. It shows the blocked user's note and can send a
 * command to remove that user, going back to the previous form once the command reports success.
 * Two rows are equal when their notes carry the same user id, and the hash follows that id.
 */
using Assets.Model;
using Assets.Model.Gameplay.Messages.Commands;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Controls;

namespace Assets.ViewModel.Forms.MailBlackList
{
    public class BlackListItemContext : SimpleContext
    {
        private readonly long _userId;

        public readonly UserNoteContext UserNote = new UserNoteContext();

        public BlackListItemContext(long userId)
        {
            UserNote.Set(userId);
            _userId = userId;
        }

        public void RemoveFromBlackList()
        {
            // The form goes back only in the IfOk callback, so a failed removal leaves this form
            // open.
            new MessageBlackListRemoveCmd(_userId).IfOk(cmd => AppViewModel.Forms.OpenPrevious()).Execute();
        }

        public override bool Equals(object obj)
        {
            if (object.ReferenceEquals(obj, this)) return true;
            var item = obj as BlackListItemContext;
            return item != null && item.UserNote != null && UserNote != null && item.UserNote.UserId == UserNote.UserId;
        }

        public override int GetHashCode()
        {
            // The long id is narrowed to int, which still gives equal ids equal hashes, as Equals
            // requires.
            return UserNote == null ? 0 : (int) UserNote.UserId;
        }
    }
}
