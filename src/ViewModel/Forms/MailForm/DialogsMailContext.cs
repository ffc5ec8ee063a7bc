/*
 * Lists the user's mail dialogs, leaving out blacklisted correspondents and any dialog with the
 * user's own id; Subscribe hooks the messages-changed event into the context's subscriber.
 */
namespace Assets.ViewModel.Forms.MailForm
{
    using Assets.Model;
    using Assets.Model.Gameplay;
    using Assets.ViewModel.Common.Contextes;
    using Assets.ViewModel.Common.Contextes.Core;
    using System;
    using System.Linq;

    public class DialogsMailContext : RefreshableContext
    {
        public readonly Collection<DialogsListItem> Dialogs = new Collection<DialogsListItem>();

        protected override void Refresh(UserReadContext user)
        {
            System.Collections.ObjectModel.ReadOnlyCollection<long> blackList = user.Messages.BlackList;
            // Each kept dialog becomes one DialogsListItem filled through its Set method.
            this.Dialogs.Set<DialogsListItem, Assets.Model.Gameplay.Messages.Data.MessageDialog>(user.Messages.Dialogs.Where<Assets.Model.Gameplay.Messages.Data.MessageDialog>(d => !blackList.Contains(d.UserId) && !((long) d.UserId == (long) user.Id)));
        }

        protected override void Subscribe(UserReadContext user)
        {
            this.Subscriber.Enable(user.Messages.OnMessagesChanged);
        }
    }
}
