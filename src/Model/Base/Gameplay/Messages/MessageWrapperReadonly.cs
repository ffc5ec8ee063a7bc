/*
 * Holds the message state shared by the read-only and changing wrappers: the user's message data,
 * a repository chosen once from settings, the change events and three sets of pending read,
 * removed and global-read ids. The Purge methods drain those sets for a caller that takes
 * ownership of the ids. The rest answers questions about global messages: whether one is read, how
 * many are unread and which to show at login, chosen by a show mode from settings or an A/B test.
 * ProcessBattle records won robberies and city downgrades in the user and location notes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Common.AbTests;
using Assets.Model.Common.Events;
using Assets.Model.Common.ProfanityFilter;
using Assets.Model.Base.Common.Settings;
using Assets.Model.Base.Gameplay.Alliances.Cities;
using Assets.Model.Gameplay.Messages.Data;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Gameplay.Users.Data;
using Assets.Model.Gameplay.Users;
using Assets.Model.Gameplay.Messages;

namespace Assets.Model.Base.Gameplay.Messages
{
    public abstract class MessageWrapperReadonly
    {
        protected readonly UserGameData GameData;

        protected readonly UserMessageData Data;
        protected readonly MessagesRepository MessagesRepository;

        public UserEvent OnMessagesAdded = new UserEvent("Messages.OnMessageAdded");
        public UserEvent OnMessagesChanged = new UserEvent("Messages.OnMessagesChanged");
        public UserEvent OnBlackListChanged = new UserEvent("Messages.OnBlackListChanged");

        /// <summary>
        /// Filled by the changing subclass and emptied only by the Purge methods below.
        /// </summary>
        protected readonly HashSet<long> ReadMessageIds = new HashSet<long>();
        protected readonly HashSet<long> RemovedMessageIds = new HashSet<long>();
        protected readonly HashSet<int> ReadGlobalMessagesIds = new HashSet<int>();

        protected MessageWrapperReadonly(User user)
        {
            Data = user.GameData.MessageData.MustBeUpdatable();
            GameData = user.GameData.MustBeUpdatable();
            // The repository type is fixed at construction, so changing the setting later does not
            // affect an existing wrapper.
            MessagesRepository = AppModel.Settings.Features.Messages.ExternalStorageEnabled
                                     ? (MessagesRepository)new ExternalMessagesRepository(user)
                                     : new UserMessagesRepository(user);
        }

        public IMessagesRepository Repository
        {
            get { return MessagesRepository; }
        }

        public List<GlobalMessage> GlobalMessages { get; protected set; }

        public ICollection<long> BlackList
        {
            get { return Data.BlackList; }
        }

        /// <summary>
        /// Returns null rather than an empty list when nothing is pending. Otherwise it copies the
        /// ids and clears the set, so each id is handed out once.
        /// </summary>
        public List<long> PurgeReadMessages()
        {
            if (ReadMessageIds.Count == 0)
                return null;
            var collection = new List<long>(ReadMessageIds);
            ReadMessageIds.Clear();
            return collection;
        }

        public List<long> PurgeRemovedMessages()
        {
            if (RemovedMessageIds.Count == 0)
                return null;
            var collection = new List<long>(RemovedMessageIds);
            RemovedMessageIds.Clear();
            return collection;
        }

        public List<int> PurgeReadGlobalMessages()
        {
            if (ReadGlobalMessagesIds.Count == 0)
                return null;
            var collection = new List<int>(ReadGlobalMessagesIds);
            ReadGlobalMessagesIds.Clear();
            return collection;
        }

        /// <summary>
        /// Without global message data, every global message counts as read.
        /// </summary>
        public bool IsRead(GlobalMessage message)
        {
            if (GameData.GlobalMessagesData == null)
                return true;
            return !GameData.GlobalMessagesData.UnreadMessageIds.Contains(message.Id);
        }

        /// <summary>
        /// Only battle results the attacker won count. A robbery updates the defender's note, and
        /// otherwise a plain attack that downgraded an alliance city updates that city's note. Both
        /// use the message time.
        /// </summary>
        public void ProcessBattle(Data.Message message)
        {
            BattleResult battleResult = message.Body.BattleResult;

            if (message.Body.TypeId == MessageTypeId.BattleResult && battleResult != null && battleResult.AttackerWon)
            {
                AllianceCityBattleInfo cityInfo = battleResult.AllianceCityInfo;
                DateTime time = message.Body.Time;

                bool isRobbery = battleResult.AttackerTroopsOrder == TroopsOrderId.Robbery;
                bool isAttackCityDowngraded = battleResult.AttackerTroopsOrder == TroopsOrderId.Attack &&
                                              cityInfo != null && cityInfo.Downgraded;

                if (isRobbery)
                    AppModel.UserNotes.UpdateRobberyDate(battleResult.DefenderUserId, time);
                else if (isAttackCityDowngraded)
                    AppModel.LocationNotes.UpdateLastDowngradeTime(cityInfo.CityId, time);
            }
        }

        public int GetGlobalMessagesUnreadCount()
        {
            // Like IsRead, missing GlobalMessagesData means every global message counts as read.
            if (GameData.GlobalMessagesData == null)
                return 0;
            return GlobalMessages.Count(gm => GameData.GlobalMessagesData.UnreadMessageIds.Contains(gm.Id));
        }

        /// <summary>
        /// An AbTest setting is resolved per user: members of the News group get ByMessage, all
        /// others get OnceADay. Any other mode shows nothing.
        /// </summary>
        public MessagePair GetShowingMessage()
        {
            GlobalMessageShowModeSettings settings = AppModel.Settings.Features.GlobalMessageShowMode;

            GlobalMessageShowModeId id = settings.Id;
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

        /// <summary>
        /// Each pair keeps its position in GlobalMessages but is checked from the highest Id down,
        /// so for ids 3, 7 and 5 the order is 7, 5, 3. The first message whose show mode is
        /// satisfied is returned. Modes not listed in the switch are skipped.
        /// </summary>
        private MessagePair ByMessage()
        {
            List<MessagePair> messagePairs = GlobalMessages.Select((m, i) => new MessagePair
                                                                       {
                                                                           Index = i,
                                                                           Message = m
                                                                       }).OrderByDescending(p => p.Message.Id).ToList();

            foreach (MessagePair messagePair in messagePairs)
            {
                bool firstSignIn = UserReadContext.Current.Stats.IsFirstSignInToday;
                bool isRead = IsRead(messagePair.Message);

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

        /// <summary>
        /// With no unread message, it falls back to ByMessage. Otherwise the oldest unread message
        /// is shown only on the first sign-in today, at or above minLevel, and after at least
        /// daysAfterRegistration whole days. For example, a user registered 2.5 days ago has Days
        /// equal to 2, so a threshold of 3 returns null.
        /// </summary>
        private MessagePair OnceADay(int minLevel, int daysAfterRegistration)
        {
            MessagePair notReadMessage = GetNotReadMessage();
            if (notReadMessage == null)
                return ByMessage();

            if (!UserReadContext.Current.Stats.IsFirstSignInToday)
                return null;

            int level = GameData.Account.Level;
            TimeSpan difference = AppModel.ServerTime.UtcNow - UserReadContext.Current.Stats.RegistratinTime;

            if (level < minLevel || difference.Days < daysAfterRegistration)
                return null;

            return notReadMessage;
        }

        /// <summary>
        /// Finds the unread message with the lowest Id and its position in the list. If ids 9 and 4
        /// are unread at positions 0 and 2, it returns index 2. Because the comparison is strict,
        /// equal ids keep the earlier one.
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
    }
}
