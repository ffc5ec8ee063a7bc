/*
 * Keeps the news tab's item list sorted by message type, then unread before read (false sorts
 * before true), then by descending id, so higher ids come first. ReadAllState marks every
 * currently listed message as read within one edit session.
 */
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Forms.Settings
{
    public class NewsTabContext : RefreshableContext
    {
        public readonly Collection<NewsItemContext> NewsList = new Collection<NewsItemContext>();


        #region Refresh methods
        protected override void Refresh(UserReadContext user)
        {
            NewsList.Set(user.Messages.GlobalMessages.OrderBy(m => m.Type).ThenBy(m => user.Messages.IsRead(m)).ThenByDescending(m => m.Id));
        }
        #endregion


        #region User actions
        /// <summary>
        /// Marks the items from the last Refresh, so messages that arrived after it are left
        /// unread.
        /// </summary>
        public void ReadAllState()
        {
            using (var user = AppModel.EditUser())
            {
                foreach (var item in NewsList)
                    user.Messages.MarkGlobalMessageAsRead(item.MessageId);
            }
        }
        #endregion
    }
}
