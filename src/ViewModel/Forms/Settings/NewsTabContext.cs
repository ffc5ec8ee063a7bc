/*
 * Shows global messages as a list. NewsTabContext hands the user's global message list to its
 * collection on each refresh, and each NewsItemContext receives one message through Set. From it,
 * the item derives a title, shortened text, image path and unread flag. Clicking an item opens the
 * full news form at that message's index.
 */
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.Model;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Messages.Data;
using Assets.ViewModel.Forms.News;
using Assets.ViewModel.Base;

namespace Assets.ViewModel.Forms.Settings
{
    public class NewsItemContext : RefreshableContext, ISettableContext<GlobalMessage>
    {
        public readonly StringProperty Title = new StringProperty();
        public readonly StringProperty Description = new StringProperty();
        public readonly StringProperty ImageUrl = new StringProperty();
        public readonly BoolProperty IsNew = new BoolProperty();
        private GlobalMessage _message;

        public void Set(GlobalMessage message)
        {
            // The same instance means nothing changed, so no refresh is scheduled.
            if (ReferenceEquals(_message, message))
            {
                return;
            }
            _message = message;
            MarkAsDirty();
        } 

        protected override void Refresh(UserReadContext user)
        {
            // An item with no message keeps its previous properties and ignores clicks.
            if (_message == null)
            {
                return;
            }
            Title.Set(_message.Header ?? string.Empty);
            var description = _message.Text ?? string.Empty;
            // Shows at most the first 100 characters, so a 250-character text becomes its first
            // 100 characters with no marker added.
            Description.Set(description.Length > 100 ? description.Substring(0, 100) : description);
            ImageUrl.Set(_message.PathToImage ?? string.Empty);
            IsNew.Set(!user.Messages.IsRead(_message));
        }

        public void OnClick()
        {
            if (_message == null)
            {
                return;
            }

            using (var user = AppModel.ReadUser())
            {
                AppViewModel.Forms.Open(FormType.NewsForm, new NewsContext.State()
                {
                    Message = _message,
                    Index = user.Messages.GlobalMessages.IndexOf(_message)
                });
            }
        }
    }
    
    public class NewsTabContext : RefreshableContext
    {
        public readonly Collection<NewsItemContext> NewsList = new Collection<NewsItemContext>();

        protected override void Refresh(UserReadContext user)
        { 
            // Rebuilds the item contexts from the current global message list on every refresh.
            NewsList.Set(user.Messages.GlobalMessages);
        }
    }
}
