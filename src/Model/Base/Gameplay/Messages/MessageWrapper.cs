/*
 * Adds the changing operations to the read-only message model: adding, removing and marking
 * messages, global messages and the blacklist. Each change is recorded as an id in a pending set
 * that the base class's Purge methods drain, and the Undo methods put drained ids back. The Apply
 * methods replay the recorded ids onto the repository. Events are enqueued only when something
 * actually changed, except for blacklist edits.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Common.Events;
using Assets.Model.Common.ProfanityFilter;
using Assets.Model.Gameplay.Messages.Data;
using Assets.Model.Base.Gameplay.Users;

namespace Assets.Model.Base.Gameplay.Messages
{
    public class MessageWrapper : MessageWrapperReadonly
    {
        public MessageWrapper(User user) : base(user)
        {
        }

        /// <summary>
        /// Hides the base property with the concrete repository type, which gives these methods
        /// access to Add, Remove, GetDialog and MarkAsRead.
        /// </summary>
        public new MessagesRepository Repository
        {
            get { return MessagesRepository; }
        }

        /// <summary>
        /// Puts ids taken by PurgeReadMessages back into the pending set, so the next purge returns
        /// them again. Ids already pending collapse, because the set is a HashSet.
        /// </summary>
        public void UndoPurgeReadMessages(IEnumerable<long> readMessages)
        {
            foreach (long id in readMessages)
                ReadMessageIds.Add(id);
        }

        public void UndoPurgeRemovedMessages(IEnumerable<long> removedMessages)
        {
            foreach (long id in removedMessages)
                RemovedMessageIds.Add(id);
        }

        public void UndoPurgeReadGlobalMessages(IEnumerable<int> readGlobalMessages)
        {
            foreach (int id in readGlobalMessages)
                ReadGlobalMessagesIds.Add(id);
        }

        /// <summary>
        /// The id is the counter value before the call. If NextMesssageId is 41, the message gets
        /// 41 and the counter becomes 42. The revision comes from the current read context, and the
        /// text is censored before storage.
        /// </summary>
        public void AddMessage(Message message)
        {
            message.Body.Text = ProfanityManager.Censor(message.Body.Text);

            message.Header.Id = Data.NextMesssageId;
            message.Header.Revision = UserReadContext.Current.Revision;
            message.Header.IsRead = false;

            Repository.Add(message, fireEvent: true);

            Data.NextMesssageId++;

            OnMessagesAdded.Enqueue();
            OnMessagesChanged.Enqueue();
        }

        /// <summary>
        /// Nothing is recorded and no event is raised when the repository holds no such id.
        /// </summary>
        public void RemoveMessage(long messageId)
        {
            if (RemoveMessageImpl(messageId))
                OnMessagesChanged.Enqueue();
        }

        /// <summary>
        /// Duplicates are not added, but the event fires even when the id was already listed.
        /// </summary>
        public void AddToBlackList(long userId)
        {
            if (!Data.BlackList.Contains(userId))
                Data.BlackList.Add(userId);
            OnBlackListChanged.Enqueue();
        }

        public void RemoveFromBlackList(long userId)
        {
            Data.BlackList.Remove(userId);
            OnBlackListChanged.Enqueue();
        }

        /// <summary>
        /// The ids are copied into a list first, so the removal loop does not enumerate
        /// dialog.Messages while removing. One change event covers the whole dialog.
        /// </summary>
        public void RemoveDialog(long withUserId)
        {
            MessageDialog dialog = Repository.GetDialog(withUserId);
            if (dialog == null)
                return;

            List<long> messageIds = dialog.Messages.Select(m => m.Header.Id).ToList();

            foreach (long id in messageIds)
                RemoveMessageImpl(id);

            OnMessagesChanged.Enqueue();
        }

        /// <summary>
        /// The id is recorded for purging only if the repository really removed the message.
        /// </summary>
        private bool RemoveMessageImpl(long messageId)
        {
            if (!Repository.Remove(messageId))
                return false;
            RemovedMessageIds.Add(messageId);
            return true;
        }

        /// <summary>
        /// The id is recorded and dropped from the unread list. The event fires only when the id
        /// was newly added to the pending set.
        /// </summary>
        public void MarkGlobalMessageAsRead(int globalMessagesId)
        {
            bool added = ReadGlobalMessagesIds.Add(globalMessagesId);
            if (GameData.GlobalMessagesData != null)
                GameData.GlobalMessagesData.UnreadMessageIds.Remove(globalMessagesId);
            if (added)
                OnMessagesChanged.Enqueue();
        }

        public void MarkMessageAsRead(long messageId)
        {
            Message message = Repository.GetMessage(messageId);
            MarkMessageAsRead(message, force: false);
        }

        /// <summary>
        /// Ids with no message in the repository are ignored.
        /// </summary>
        public void MarkMessagesAsRead(IList<long> messageIds)
        {
            List<Message> messages = Repository.Messages.Where(m => messageIds.Contains(m.Header.Id)).ToList();
            foreach (Message message in messages)
                MarkMessageAsRead(message, force: false);
        }

        /// <summary>
        /// A null message is ignored. Dialog counters and the event are refreshed only when the
        /// message was newly marked.
        /// </summary>
        private void MarkMessageAsRead(Message message, bool force)
        {
            if (message == null)
                return;
            if (MarkMessageAsReadImpl(message, force))
            {
                MessageDialog dialog = Repository.Dialogs.FirstOrDefault(d => d.Messages.Contains(message));
                if (dialog != null)
                    dialog.UpdateCounters();
                OnMessagesChanged.Enqueue();
            }
        }

        /// <summary>
        /// The Impl call comes before "|| current" so that short-circuiting never skips the
        /// remaining messages. Changed is true if at least one message was newly marked.
        /// </summary>
        public void MarkDialogAsRead(long withUserId)
        {
            MessageDialog dialog = Repository.GetDialog(withUserId);
            if (dialog == null)
                return;

            bool changed = dialog.Messages.Aggregate(seed: false,
                                                     func: (current, message) =>
                                                           MarkMessageAsReadImpl(message, force: false) || current);
            if (changed)
            {
                dialog.UpdateCounters();
                OnMessagesChanged.Enqueue();
            }
        }

        /// <summary>
        /// With force set, a message already read is marked again. In every case where it returns
        /// true, it records the id and updates the repository.
        /// </summary>
        private bool MarkMessageAsReadImpl(Message message, bool force)
        {
            if (!force && message.Header.IsRead)
                return false;
            message.Header.IsRead = true;
            ReadMessageIds.Add(message.Header.Id);

            Repository.MarkAsRead(message);

            return true;
        }

        /// <summary>
        /// Re-marks every recorded id with force, so messages already flagged as read are still
        /// pushed to the repository. Ids missing from the repository come back null and are
        /// skipped.
        /// </summary>
        public void ApplyReadMessages()
        {
            foreach (long id in ReadMessageIds)
            {
                Message msg = Repository.GetMessage(id);
                MarkMessageAsRead(msg, force: true);
            }
        }

        /// <summary>
        /// Recorded removals are not replayed when external storage is on.
        /// </summary>
        public void ApplyDeletedMessages()
        {
            if (AppModel.Settings.Features.Messages.ExternalStorageEnabled)
                return;
            foreach (long id in RemovedMessageIds)
                RemoveMessageImpl(id);
        }

        /// <summary>
        /// The Contains check means the Add inside MarkGlobalMessageAsRead always returns false
        /// here. So this only clears unread ids and raises no event.
        /// </summary>
        public void ApplyReadGlobalMessages()
        {
            foreach (GlobalMessage gMessage in GlobalMessages)
            {
                if (ReadGlobalMessagesIds.Contains(gMessage.Id))
                    MarkGlobalMessageAsRead(gMessage.Id);
            }
        }

        /// <summary>
        /// The list is stored by reference. The unread count and the login message choice read it
        /// later.
        /// </summary>
        public void SetGlobalMessages(List<GlobalMessage> gMessages)
        {
            GlobalMessages = gMessages;

        }
    }
}
