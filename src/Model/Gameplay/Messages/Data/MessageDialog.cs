/*
 * Groups the messages exchanged with one other user and caches their unread count and last-update
 * time. UpdateCounters must run after the list changes, because the unread dialog count and
 * CompareTo read only the cached values.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Common.Events;
using Assets.Model.Gameplay.Achievements;
using Assets.Model.Gameplay.Alliances;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Technologies;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Gameplay.Users;
using Assets.Model.Gameplay.Users.Data;

namespace Assets.Model.Gameplay.Messages.Data
{
    public class MessageDialog : IComparable<MessageDialog>
    {
        public MessageDialog(long userId, List<Message> messages)
        {
            UserId = userId;
            Messages = messages;
        }

        public long UserId { get; private set; }

        public List<Message> Messages { get; private set; }

        public DateTime LastUpdateTime { get; private set; }

        public int UnreadCount { get; private set; }

        public void SortMessages()
        {
            // Oldest first by body time.
            Messages.Sort((m1, m2) => m1.Body.Time.CompareTo(m2.Body.Time));
        }

        public void UpdateCounters()
        {
            // Tick zero is the earliest DateTime, so any message time replaces it and an empty
            // dialog stays at the minimum.
            LastUpdateTime = new DateTime(0);
            UnreadCount = 0;
            foreach (var message in Messages)
            {
                if (!message.Header.IsRead && message.Body.UserIdTo.HasValue &&
                    AppModel.UserId == message.Body.UserIdTo.Value &&
                    (!message.Body.UserIdFrom.HasValue || message. Body.UserIdFrom.Value != AppModel.UserId))
                    ++UnreadCount;
                if (message.Body.Time > LastUpdateTime)
                    LastUpdateTime = message.Body.Time;
            }
        }

        public int CompareTo(MessageDialog other)
        {
            if (other == null)
                return 1;
            // The arguments are swapped so that sorting puts the most recently updated dialog
            // first; a null other sorts before this one.
            return other.LastUpdateTime.CompareTo(LastUpdateTime);
        }

        public override string ToString()
        {
            return string.Format("Target User = {0}, Count = {1}", UserId, Messages.Count);
        }
    }
}
