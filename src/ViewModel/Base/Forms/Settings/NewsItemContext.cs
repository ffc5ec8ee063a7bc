/*
 * Shows one global news message as a list item. Set stores the message and marks the context dirty
 * only when a different message arrives. Refresh then fills the title, a first-line description,
 * the preview image and the unread flag, using empty strings in place of null fields. Clicking
 * opens the news form with the message and its index in the user's global message list.
 */
using System;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Messages.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Common.Navigation;
using Assets.ViewModel.Forms.News;

namespace Assets.ViewModel.Base.Forms.Settings
{
    public class NewsItemContext : RefreshableContext, ISettableContext<GlobalMessage>
    {
        private GlobalMessage _message;

        /// <summary>
        /// Only valid after Set has stored a non-null message; before that, reading it dereferences
        /// null.
        /// </summary>
        public int MessageId { get { return _message.Id; } }


        public readonly StringProperty Title = new StringProperty();
        public readonly StringProperty Description = new StringProperty();
        public readonly StringProperty ImageUrl = new StringProperty();
        public readonly BoolProperty IsNew = new BoolProperty();


        public void Set(GlobalMessage message)
        {
            // Setting the same message again skips MarkAsDirty, so no extra refresh is triggered.
            if (_message == message)
                return;

            _message = message;
            MarkAsDirty();
        }

        protected override void Refresh(UserReadContext user)
        {
            if (_message == null)
                return;

            Title.Set(_message.Header ?? string.Empty);
            Description.Set(ProcessNewsDescription(_message.Text ?? string.Empty));
            ImageUrl.Set(_message.PathToPreviewImage ?? string.Empty);
            // IsNew is the inverse of the user's read state for this message.
            IsNew.Set(!user.Messages.IsRead(_message));
        }

        public void OnClick()
        {
            if (_message == null)
                return;

            using (var user = AppModel.ReadUser())
            {
                AppViewModel.Forms.Open(FormType.NewsForm,
                    new NewsContext.State
                    {
                        Message = _message,
                        Index = user.Messages.GlobalMessages.IndexOf(_message)
                    });
            }
        }


        /// <summary>
        /// Keeps only the text before the first newline: "Hello\nWorld" gives index 5 and returns
        /// "Hello". With no newline (-1), or a newline at position 0, the whole string is returned.
        /// </summary>
        protected string ProcessNewsDescription(string str)
        {
            int index = str.IndexOf('\n');
            return index <= 0 ? str : str.Substring(0, index);
        }
    }
}
