/*
 * Read-side view of one user's messages and global announcements, backed by the message data and
 * game data taken at construction. Message queries run directly on Data.Messages, and each message
 * maps to a single adviser type. Dialogs are a separate list whose counters decide the unread
 * dialog count. Ids of read and deleted messages and of read announcements collect in sets that
 * the Purge methods drain, handing each id out once. GetShowingMessage turns the configured show
 * mode, possibly through the News test, into one announcement for sign-in, and ProcessBattle
 * records robbery dates from battle reports.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Assets.Model.Base.Common.AbTests;
using Assets.Model.Base.Gameplay.Messages;
using Assets.Model.Common.Settings;
using Assets.Model.Common.Events;
using Assets.Model.Gameplay.Messages.Commands;
using Assets.Model.Gameplay.Technologies;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Gameplay.Users;
using Assets.Model.Gameplay.Users.Data;

namespace Assets.Model.Gameplay.Messages.Data
{
    public abstract class MessageWrapperReadonly : IMessagesRepository
    {
        public UserEvent OnMessagesAdded = new UserEvent("Messages.OnMessageAdded");
        public UserEvent OnMessagesChanged = new UserEvent("Messages.OnMessagesChanged");
        public UserEvent OnBlackListChanged = new UserEvent("Messages.OnBlackListChanged");

        protected readonly long UserId;
        protected readonly UserGameData GameData;
        protected readonly UserMessageData Data;
        public readonly List<MessageDialog> Dialogs = new List<MessageDialog>();
        /// <summary>
        /// Pending ids are kept as sets, so an id marked twice is reported once; each Purge method
        /// empties its set.
        /// </summary>
        protected readonly HashSet<long> ReadMessageIds = new HashSet<long>();
        protected readonly HashSet<long> DeletedMessageIds = new HashSet<long>();
        protected readonly HashSet<int> ReadGlobalMessagesIds = new HashSet<int>();

        protected MessageWrapperReadonly(User user)
        {
            UserId = user.Id;
            // Both references pass through MustBeUpdatable before they are kept, and every query
            // below reads them.
            Data = UpdatableUtils.MustBeUpdatable(user.GameData.MessageData);
            GameData = UpdatableUtils.MustBeUpdatable(user.GameData);
        }

        public ReadOnlyCollection<Message> Messages
        {
            get { return Data.Messages.AsReadOnly(); }
        }

        /// <summary>
        /// The messages are kept in the user's own data, so this wrapper is their repository.
        /// </summary>
        public IMessagesRepository Repository
        {
            get { return this; }
        }

        IEnumerable<Message> IMessagesRepository.Messages
        {
            get { return Messages; }
        }

        IEnumerable<MessageDialog> IMessagesRepository.Dialogs
        {
            get { return Dialogs; }
        }

        /// <summary>
        /// Linear search by header id; List.Find gives null when no message has that id.
        /// </summary>
        public Message GetMessage(long messageId)
        {
            return Data.Messages.Find(message => message.Header.Id == messageId);
        }

        /// <summary>
        /// Reports of any of the given advisers, newest first like GetAdviserReports.
        /// </summary>
        public IEnumerable<Message> GetReports(params AdviserTypeId[] adviserTypes)
        {
            // Combines the given flags with bitwise or into one mask for GetAdviserReports.
            return GetAdviserReports(adviserTypes.Aggregate(AdviserTypeId.None, (mask, type) => mask | type));
        }

        public ReadOnlyCollection<long> BlackList
        {
            get { return Data.BlackList.AsReadOnly(); }
        }

        public int UnreadDialogsCount
        {
            // Depends on each dialog's UnreadCount, which stays stale until UpdateCounters runs.
            get { return Dialogs.Count(dialog => dialog.UnreadCount > 0); }
        }

        public List<GlobalMessage> GlobalMessages { get; protected set; }

        /// <summary>
        /// Returns null rather than an empty list when nothing is pending; the ids are copied
        /// before the clear, so the caller owns the returned list.
        /// </summary>
        public List<long> PurgeReadMessages()
        {
            if (ReadMessageIds.Count == 0)
                return null;
            var ids = new List<long>(ReadMessageIds);
            ReadMessageIds.Clear();
            return ids;
        }

        public List<long> PurgeDeletedMessages()
        {
            if (DeletedMessageIds.Count == 0)
                return null;
            var ids = new List<long>(DeletedMessageIds);
            DeletedMessageIds.Clear();
            return ids;
        }

        public List<int> PurgeReadGlobalMessages()
        {
            if (ReadGlobalMessagesIds.Count == 0)
                return null;
            var ids = new List<int>(ReadGlobalMessagesIds);
            ReadGlobalMessagesIds.Clear();
            return ids;
        }

        public int GetUnreadAdviserReportsCount(AdviserTypeId adviserType)
        {
            return
                Data.Messages.Count(message => !message.Header.IsRead && 0 != (GetAdviserTypeId(UserId, message) & adviserType));
        }

        public IEnumerable<Message> GetAdviserReports(AdviserTypeId adviserType = AdviserTypeId.None)
        {
            // The query is deferred: it runs when enumerated, reflects Data.Messages at that
            // moment, and returns matches in reverse of stored order.
            return Data.Messages.Where(message => 0 != (GetAdviserTypeId(UserId, message) & adviserType)).Reverse();
        }

        private static AdviserTypeId GetAdviserTypeId(long userId, Message message)
        {
            var refUserId = message.Header.RefUserId;
            var type = message.Body.TypeId;
            
                // Checks run in order and the first match wins, so any message with a RefUserId is
                // Diplomatic whatever its type; types matched nowhere give None.
                if (refUserId.HasValue)
                    return AdviserTypeId.Diplomatic;
                if (type == MessageTypeId.ReinforcmentArrived ||
                    type == MessageTypeId.TroopsSentBack)
                    return AdviserTypeId.Military;
                if (type == MessageTypeId.BattleResult)
                    return AdviserTypeId.Military;
                if (type == MessageTypeId.ResourcesArrived)
                    return AdviserTypeId.Trade;
                if (type == MessageTypeId.DrawingPartArrived || type == MessageTypeId.DrawingPartResearched ||
                    type== MessageTypeId.TechnologyResearched || type == MessageTypeId.RaidLocationAdded)
                    return AdviserTypeId.Scientific;
                 if (type == MessageTypeId.ClanInvited ||
                        type == MessageTypeId.ClanAccepted ||
                        type == MessageTypeId.ClanDeclined  ||
                        type == MessageTypeId.ClanCancelled ||
                        type == MessageTypeId.AllianceInvited ||
                        type == MessageTypeId.AllianceRequestAccepted ||
                        type == MessageTypeId.AllianceRequestDeclined ||
                        type == MessageTypeId.AllianceRemoved ||
                        type == MessageTypeId.AllianceRankChanged ||
                        type == MessageTypeId.AllianceMemberAdded ||
                        type == MessageTypeId.AllianceMemberDeleted ||
                        type == MessageTypeId.AllianceMemberRankChanged || 
                        type == MessageTypeId.AllianceAchievementCompleted ||
                        type == MessageTypeId.AllianceDiplomaticStateOffered ||
                        type == MessageTypeId.AllianceDiplomaticStateChanged ||
                        type == MessageTypeId.AllianceDiplomaticStateCancelled ||
                        type == MessageTypeId.AllianceDiplomaticStateTermination ||
                        type == MessageTypeId.AllianceDiplomaticStateTerminationCancelled ||
                        type == MessageTypeId.AllianceDiplomaticStateTerminationConfirmed ||
                        type == MessageTypeId.AllianceDiplomaticStateTerminated)  
                     return AdviserTypeId.Diplomatic;
                if (type == MessageTypeId.VipStatusSet)
                    return AdviserTypeId.Administrative;

            return AdviserTypeId.None;
        }

        public bool IsRead(GlobalMessage message)
        {
            // Without global message data every announcement counts as read; otherwise read means
            // absent from UnreadMessageIds.
            if (GameData.GlobalMessagesData == null)
                return true;
            return !GameData.GlobalMessagesData.UnreadMessageIds.Contains(message.Id);
        }

        public MessagePair GetShowingMessage()
        {
            GlobalMessageShowModeSettings settings = AppModel.Settings.Features.GlobalMessageShowMode;

            GlobalMessageShowModeId id = settings.Id;
            // The AbTest setting is resolved per user: members of the News group get ByMessage and
            // everyone else gets OnceADay. Any other id yields no announcement.
            if (id == GlobalMessageShowModeId.AbTest)
                id = AppModel.AbTest.IsUserInGroup(AbTestGroupId.News)
                         ? GlobalMessageShowModeId.ByMessage
                         : GlobalMessageShowModeId.OnceADay;

            switch (id)
            {
                case GlobalMessageShowModeId.ByMessage:
                    return ByMessage();
                case GlobalMessageShowModeId.OnceADay:
                    return OnceADay(settings.MinLevel, settings.DaysAfterRegistration);

                default:
                    return null;
            }
        }

        private MessagePair ByMessage()
        {
            // Pairs keep each announcement's position in GlobalMessages before sorting by Id
            // descending, so the highest id is tried first and the first whose show mode passes
            // wins. Example: id 5 with ShowIfNotRead, already read, is skipped; then id 3 with
            // Show is returned with its original index.
            List<MessagePair> messagePairs = GlobalMessages.Select((m, i) => new MessagePair
                                                                       {
                                                                           Index = i,
                                                                           Message = m
                                                                       }).OrderByDescending(p => p.Message.Id).ToList();

            foreach (MessagePair messagePair in messagePairs)
            {
                bool firstSignIn = UserReadContext.Current.Stats.IsFirstSignInToday;
                bool isRead = IsRead(messagePair.Message);

                // Modes not listed here, such as an unset 0, fall out of the switch and the loop
                // moves on.
                switch (messagePair.Message.ShowMode)
                {
                    case ShowOnLoginMode.Show:
                        return messagePair;

                    case ShowOnLoginMode.ShowIfNotRead:
                        if (!isRead)
                            return messagePair;
                        break;

                    case ShowOnLoginMode.ShowOnFirst:
                        if (firstSignIn)
                            return messagePair;
                        break;

                    case ShowOnLoginMode.ShowOnFirstIfNotRead:
                        if (firstSignIn && !isRead)
                            return messagePair;
                        break;
                }
            }

            return null;
        }

        private MessagePair OnceADay(int minLevel, int daysAfterRegistration)
        {
            // When every announcement is read this falls back to ByMessage, so Show and
            // ShowOnFirst announcements can still open.
            MessagePair notReadMessage = GetNotReadMessage();
            if (notReadMessage == null)
                return ByMessage();

            if (!UserReadContext.Current.Stats.IsFirstSignInToday)
                return null;

            int level = GameData.Account.Level;
            // Days counts whole days only: a user registered 2.5 days ago has 2, which fails a
            // setting of 3. Likewise level 4 fails a minimum of 5.
            TimeSpan difference = AppModel.ServerTime.UtcNow - UserReadContext.Current.Stats.RegistratinTime;

            if (level < minLevel || difference.Days < daysAfterRegistration)
                return null;

            return notReadMessage;
        }

        /// <summary>
        /// Picks the unread announcement with the lowest id, unlike ByMessage, which starts from
        /// the highest; the strict comparison keeps the earlier position on equal ids.
        /// </summary>
        private MessagePair GetNotReadMessage()
        {
            int index = 0;
            GlobalMessage globalMessage = null;
            int i;

            for (i = 0; i < GlobalMessages.Count; i++)
            {
                GlobalMessage message = GlobalMessages[i];
                if (IsRead(message))
                    continue;;

                if (globalMessage == null)
                {
                    index = i;
                    globalMessage = message;
                }
                else if (globalMessage.Id > message.Id)
                {
                    index = i;
                    globalMessage = message;
                }
            }

            if (globalMessage == null)
                return null;

            return new MessagePair
                       {
                           Index = index,
                           Message = globalMessage
                       };
        }

        public void ProcessBattle(Message message)
        {
            var battleResult = message.Body.BattleResult;
            // Only a robbery the attacker won is recorded, keyed by the defender's id with the
            // report time.
            if (message.Body.TypeId == MessageTypeId.BattleResult && 
                battleResult != null &&
                battleResult.AttackerWon  && battleResult.AttackerTroopsOrder == TroopsOrderId.Robbery)
            {
                var user = battleResult.DefenderUserId;
                AppModel.UserNotes.UpdateRobberyDate(user, message.Body.Time);
            }
        }
    }
}
