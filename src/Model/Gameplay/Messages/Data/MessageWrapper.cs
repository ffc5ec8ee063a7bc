/*
 * Keeps the current user's message list and the dialogs built from it in step with local actions,
 * working on the read-only base class's Data, Dialogs, id sets and events. New messages are
 * censored, given the next id from Data, and queued as added and changed. Removals and read marks
 * also record the message id in DeletedMessageIds or ReadMessageIds. UpdateDialogsImpl rebuilds
 * Dialogs from Data.Messages after most removals and on full refreshes, while AddMessage rebuilds
 * them only when asked. The Apply methods replay recorded read and deleted ids onto the messages,
 * and the UndoPurge methods put ids back into those sets.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Common;
using Assets.Model.Common.ProfanityFilter;
using Assets.Model.Gameplay.Users;
using Assets.Model.Gameplay.Units;
using Assets.Model.Gameplay.Units.Payloads;
using System.Linq;

namespace Assets.Model.Gameplay.Messages.Data
{
	public class MessageWrapper : MessageWrapperReadonly
	{
		/// <summary>
		/// Exposes the base class's GlobalMessages with a public setter; both accessors go straight
		/// to the base member.
		/// </summary>
		public List<GlobalMessage> GlobalMessages
		{
			set { base.GlobalMessages = value; }
			get { return base.GlobalMessages; }
		}

		/// <summary>
		/// Censors the text of every message already in Data before the first dialog rebuild, so
		/// dialogs and listeners get the censored text.
		/// </summary>
		public MessageWrapper(User user) : base(user)
		{
			foreach (Message m in Data.Messages)
				m.Body.Text = ProfanityManager.Censor(m.Body.Text);

			UpdateOnFullUserRefresh();
		}

		/// <summary>
		/// Adds each given id back into ReadMessageIds; no message is marked read here until
		/// ApplyReadMessages runs.
		/// </summary>
		public void UndoPurgeReadMessages(IEnumerable<long> readMessages)
		{
			foreach (long readMessageId in readMessages)
				ReadMessageIds.Add(readMessageId);
		}

		/// <summary>
		/// Adds each given id back into DeletedMessageIds; the messages stay in Data until
		/// ApplyDeletedMessages runs.
		/// </summary>
		public void UndoPurgeDeletedMessages(IEnumerable<long> deletedMessages)
		{
			foreach (long readMessageId in deletedMessages)
				DeletedMessageIds.Add(readMessageId);
		}

        /// <summary>
        /// Works like the other undo methods, but for global message ids in ReadGlobalMessagesIds.
        /// </summary>
        public void UndoPurgeReadGlobalMessages(IEnumerable<int> readGlobalMessages)
        {
            foreach (int readGlobalMessageId in readGlobalMessages)
                ReadGlobalMessagesIds.Add(readGlobalMessageId);
        }

		/// <summary>
		/// Records a VIP continuation result as a message from user 0 to the current user at server
		/// time, carrying the activator item id. Success picks the succeeded type and failure the
		/// failed one.
		/// </summary>
		public void VipStatusContinued(int itemId, bool success)
		{
		    var messageTypeId = success ? MessageTypeId.VipContinuationSucceded : MessageTypeId.VipContinuationFailed;
		    var now = AppModel.ServerTime.UtcNow;
		    var message = NewMessage(messageTypeId, now, 0, AppModel.UserId);
			message.Body.VipActivatorId = itemId;
			AddMessage(message);
		}

		/// <summary>
		/// Builds the message by hand, so no sender or receiver id is set; its type is not one that
		/// UpdateDialogsImpl puts into dialogs.
		/// </summary>
		public void TechnologyResearched (int typeId, int level, DateTime time) {
			var message = new Message ();
			message.Header = new MessageHeader ();
			message.Body = new MessageBody ();
			message.Body.TypeId = MessageTypeId.TechnologyResearched;
			message.Body.TechnologyId = typeId;
			message.Body.TechnologyLevel = level;
			message.Body.Time = time;
			AddMessage (message);
		}

		/// <summary>
		/// Adds up to two messages, one for resources and one for a drawing part, each only when
		/// that part of the payload is non-null; a payload with neither adds nothing.
		/// </summary>
		public void TradingPayloadArrived(DateTime now, long fromUserId, long toUserId, TradingPayload payload)
		{
			if (payload.Resources != null)
			{
				var resourcesMessage = NewMessage(MessageTypeId.ResourcesArrived, now, fromUserId, toUserId);
				resourcesMessage.Body.Resources = payload.Resources;
				AddMessage(resourcesMessage);
			}
			if (payload.DrawingPart != null)
			{
				var drawingPartMessage = NewMessage(MessageTypeId.DrawingPartArrived, now, fromUserId, toUserId);
				drawingPartMessage.Body.DrawingPart = payload.DrawingPart;
				AddMessage(drawingPartMessage);
			}
		}

		/// <summary>
		/// Creates a message with an empty header; AddMessage fills in the id, revision and read
		/// flag later.
		/// </summary>
		private Message NewMessage(MessageTypeId typeId, DateTime time, long fromUserId, long toUserId, long? allianceId = null)
		{
			return new Message
			{
				Header = new MessageHeader(),
				Body = new MessageBody
				{
					TypeId = typeId,
					Time = time,
					UserIdFrom = fromUserId,
					UserIdTo = toUserId,
					AllianceId = allianceId
				}
			};
		}

		/// <summary>
		/// Every message added here is censored, takes Data.NextMesssageId as its id and the
		/// current read context's revision, and starts unread. The counter then moves on by one, so
		/// with NextMesssageId at 41 the message gets id 41 and the next one gets 42. Dialogs are
		/// rebuilt only when needUpdateDialogs is true.
		/// </summary>
		public void AddMessage(Message message, bool needUpdateDialogs = false)
		{
			message.Body.Text = ProfanityManager.Censor(message.Body.Text);

			message.Header.Id = Data.NextMesssageId;
			message.Header.Revision = UserReadContext.Current.Revision;
			message.Header.IsRead = false;

			Data.Messages.Add(message);
			Data.NextMesssageId++;

			if (needUpdateDialogs)
				UpdateDialogsImpl();

			OnMessagesAdded.Enqueue();
			OnMessagesChanged.Enqueue();
		}

		/// <summary>
		/// An unknown id yields null, which the overload below ignores.
		/// </summary>
		public void RemoveMessage(long messageId)
		{
			Message foundMessage = Data.Messages.FirstOrDefault(m => m.Header.Id == messageId);
			RemoveMessage(foundMessage);
		}

		public void RemoveMessage(Message message)
		{
			if (message == null)
				return;

			// Dialogs are rebuilt and the change event queued only if the message was actually in
			// Data.Messages.
			if (RemoveMessageInternal(message))
			{
				UpdateDialogsImpl();
				OnMessagesChanged.Enqueue();
			}
		}

		/// <summary>
		/// Adds the id at most once. The blacklist event is queued even when the id was already
		/// there, and only that event is raised here.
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
		/// Removes the message from Data.Messages and records its id in DeletedMessageIds. It
		/// returns false and records nothing when the message was not in the list.
		/// </summary>
		private bool RemoveMessageInternal(Message m)
		{
			if (Data.Messages.Remove(m))
			{
				DeletedMessageIds.Add(m.Header.Id);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Removes every message of the dialog with that user from Data, then rebuilds, which drops
		/// the now-empty dialog. Does nothing when no such dialog exists.
		/// </summary>
		public void RemoveDialog(long withUserId)
		{
			MessageDialog dialog = Dialogs.Find(d => d.UserId == withUserId);
			if (dialog == null)
				return;

			foreach (Message m in dialog.Messages)
				RemoveMessageInternal(m);

			UpdateDialogsImpl();
			OnMessagesChanged.Enqueue();
		}

		/// <summary>
		/// Records the id as read and, when global message data is loaded, drops it from that
		/// data's unread ids.
		/// </summary>
		public void MarkGlobalMessageAsRead(int globalMessagesId)
		{
			ReadGlobalMessagesIds.Add(globalMessagesId);

			if(GameData.GlobalMessagesData != null)
			{
				GameData.GlobalMessagesData.UnreadMessageIds.Remove(globalMessagesId);
			}
		}

		public void MarkMessageAsRead(long messageId)
		{
			Message foundMessage = Data.Messages.FirstOrDefault(m => m.Header.Id == messageId);
			MarkMessageAsRead(foundMessage);
		}

		/// <summary>
		/// Marks only messages whose ids are in the list and present in Data. Each newly read
		/// message refreshes its dialog's counters, and one change event is queued at the end if
		/// anything changed. Ids that are not found and messages already read are skipped.
		/// </summary>
		public void MarkMessagesAsRead(IList<long> messageIds)
		{
			var foundMessages = Data.Messages.Where(m => messageIds.Contains(m.Header.Id));
			bool changed = false;
			foreach (Message message in foundMessages)
			{
				if (MarkMessageAsReadImpl(message))
				{
					MessageDialog dialog = Dialogs.Find(d => d.Messages.Contains(message));
					if (dialog != null)
						dialog.UpdateCounters();

					changed = true;
				}
			}
			if (changed)
				OnMessagesChanged.Enqueue();
		}

		/// <summary>
		/// Null is ignored, and an already read message queues no event.
		/// </summary>
		public void MarkMessageAsRead(Message message)
		{
			if (message == null)
				return;

			if (MarkMessageAsReadImpl(message))
			{
				MessageDialog dialog = Dialogs.Find(d => d.Messages.Contains(message));
				if (dialog != null)
					dialog.UpdateCounters();

				OnMessagesChanged.Enqueue();
			}
		}

		public void MarkDialogAsRead(long withUserId)
		{
			MessageDialog dialog = Dialogs.Find(d => d.UserId == withUserId);
			if (dialog == null)
				return;

			// MarkMessageAsReadImpl sits before the || so it runs for every message; with the
			// operands swapped, marking would stop after the first newly read message. The result
			// is true if at least one message changed.
			bool markedAsReadAnyMessage = dialog.Messages.Aggregate(false, (current, message) => MarkMessageAsReadImpl(message) || current);

			if (markedAsReadAnyMessage)
			{
				dialog.UpdateCounters();
				OnMessagesChanged.Enqueue();
			}
		}

		/// <summary>
		/// Returns true only when the message goes from unread to read, which lets callers skip
		/// events for messages that were already read.
		/// </summary>
		private bool MarkMessageAsReadImpl(Message message)
		{
			if (message.Header.IsRead)
				return false;

			message.Header.IsRead = true;
			ReadMessageIds.Add(message.Header.Id);
			return true;
		}

		/// <summary>
		/// Rebuilds dialogs and queues both the messages event and the blacklist event; the
		/// constructor calls this once at the end.
		/// </summary>
		public void UpdateOnFullUserRefresh()
		{
			UpdateDialogsImpl();
			OnMessagesChanged.Enqueue();
			OnBlackListChanged.Enqueue();
		}

		/// <summary>
		/// Rebuilds Dialogs from Data.Messages while keeping each existing MessageDialog and its
		/// list object. The lists are cleared and refilled, dialogs left empty are removed, and the
		/// rest are sorted.
		/// </summary>
		private void UpdateDialogsImpl()
		{
			var dialogsWithUser = new Dictionary<long, List<Message>>(Dialogs.Count);
			foreach (MessageDialog existingDialog in Dialogs)
			{
				dialogsWithUser[existingDialog.UserId] = existingDialog.Messages;
				existingDialog.Messages.Clear();
			}

			foreach (Message message in Data.Messages)
			{
				// Only user, alliance-global, PvP rating and global mission rating messages that
				// have both a sender and a receiver id go into dialogs.
				if ((message.Body.TypeId != MessageTypeId.UserMessage && message.Body.TypeId != MessageTypeId.AllianceGlobalMessage && message.Body.TypeId != MessageTypeId.PvPRating && message.Body.TypeId != MessageTypeId.GlobalMissionRating) ||
					!message.Body.UserIdFrom.HasValue || !message.Body.UserIdTo.HasValue)
					continue;

				// The other party is whichever side is not the current user: for a message from 5
				// to current user 1, it is 5. A message where neither side is the current user
				// keeps -1 and is skipped.
				long otherUserId = -1;
				if (AppModel.UserId == message.Body.UserIdFrom.Value)
					otherUserId = message.Body.UserIdTo.Value;
				else if (AppModel.UserId == message.Body.UserIdTo.Value)
					otherUserId = message.Body.UserIdFrom.Value;

				if (otherUserId == -1)
					continue;

				// Messages with blacklisted users are left out, so a dialog holding only such
				// messages is removed below.
				if (BlackList.Contains(otherUserId))
					continue;

				List<Message> dialogMessages;
				if (dialogsWithUser.ContainsKey(otherUserId))
				{
					dialogMessages = dialogsWithUser[otherUserId];
				}
				else
				{
					// A user seen for the first time gets a new dialog that shares the list stored
					// in the map, so later messages for that user land in it.
					dialogMessages = new List<Message>();
					dialogsWithUser[otherUserId] = dialogMessages;
					Dialogs.Add(new MessageDialog(otherUserId, dialogMessages));
				}

				dialogMessages.Add(message);
			}

			// The index advances only when nothing is removed, so no dialog is skipped after
			// RemoveAt.
			for (int i = 0; i < Dialogs.Count;)
			{
				if (Dialogs[i].Messages.Count == 0)
					Dialogs.RemoveAt(i);
				else
					i++;
			}

			foreach (MessageDialog existingDialog in Dialogs)
			{
				existingDialog.SortMessages();
				existingDialog.UpdateCounters();
			}
			Dialogs.Sort();
		}

		/// <summary>
		/// Marks as read each message whose id is in ReadMessageIds, going through
		/// MarkMessageAsRead so counters and events follow.
		/// </summary>
		public void ApplyReadMessages()
		{
			foreach (Message m in Messages)
			{
				if (ReadMessageIds.Contains(m.Header.Id))
					MarkMessageAsRead(m);
			}
		}

		public void ApplyDeletedMessages()
		{
			// Walks backward so that removing a message does not shift the indexes still to be
			// visited. Dialogs are rebuilt once at the end, and no change event is queued.
			for (int i = Messages.Count - 1; i >= 0; i--)
			{
				Message m = Data.Messages[i];
				if (DeletedMessageIds.Contains(m.Header.Id))
					RemoveMessageInternal(m);
			}

			UpdateDialogsImpl();
		}

        public void ApplyReadGlobalMessages()
        {
            // Marks each global message whose id is in ReadGlobalMessagesIds, which also drops it
            // from the loaded unread ids.
            foreach (GlobalMessage m in GlobalMessages)
            {
                if (ReadGlobalMessagesIds.Contains(m.Id))
                    MarkGlobalMessageAsRead(m.Id);
            }
        }

    }
}
