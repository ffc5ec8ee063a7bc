/*
 * Builds the queue of in-game pop-up notifications for the current user and holds the lookups
 * behind the notification settings screen. Each gameplay event method in NotificationsWrapper
 * picks a UiNotificationTypeId and a localization key from the event's data. Many of them branch
 * on whether AppModel.UserId is the unit's owner or its target. They then hand off to the
 * EnqueueNotification overloads, which localize and format the text, push the notification onto
 * the shared Notifications queue and raise NotificationAdded. Consumers drain that queue through
 * Peek and Dequeue in the base class. Settings are stored per NotificationTypeId in the user's
 * game data, and the base class maps settings groups to their types and folds the per-type states
 * into one group state.
 */
using System.Collections.Generic;
using System.Linq;

using Assets.Model.Common.Events;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Messages;
using Assets.Model.Gameplay.Messages.Data;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Gameplay.SectorScene;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Static.Data;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Gameplay.Units;
using Assets.Model.Gameplay.Users;
using Assets.Model.Gameplay.Users.Data;

using Assets.Model.Base.Gameplay.Troops;
namespace Assets.Model.Gameplay.Misc
{
    /// <summary>
    /// Holds the shared state and the read and lookup methods; adding notifications and saving
    /// settings live in NotificationsWrapper.
    /// </summary>
    public abstract class NotificationsWrapperReadOnly
    {
        /// <summary>
        /// First-in, first-out store of pending notifications, filled by
        /// NotificationsWrapper.EnqueueNotification and drained by Dequeue.
        /// </summary>
        protected Queue<Notification> Notifications;
        protected UserGameData GameData;
        protected UserWrapper User;
        /// <summary>
        /// Raised once for each queued notification, after it is already in the queue.
        /// </summary>
        public UserEvent NotificationAdded = new UserEvent("NotificationsWrapper.NotificationAdded");
        /// <summary>
        /// Fixed map from each settings group to the notification types it covers, built once in
        /// the constructor.
        /// </summary>
        protected Dictionary<NotificationSettingsGroup, List<NotificationTypeId>> NotificationsDictionary;

        protected NotificationsWrapperReadOnly(Users.User user, UserWrapper wrapper)
        {
            Notifications = new Queue<Notification>();
            // Settings are read from and written to this game data object.
            GameData = UpdatableUtils.MustBeUpdatable(user.GameData);
            User = wrapper;

            NotificationsDictionary = new Dictionary<NotificationSettingsGroup, List<NotificationTypeId>>();
            // Fills the map once; a second call would throw, because Dictionary.Add rejects a key
            // that is already present.
            InitNotificationDictionary();
        }

        /// <summary>
        /// A user without notification data, or a type with no stored entry, counts as Enabled.
        /// </summary>
        public NotificationState GetNotificationState(NotificationTypeId typeId)
        {
            var settings = GameData.UnityNotificationData == null
                ? null
                : GameData.UnityNotificationData.NotificationSettings;

            NotificationState state;
            if (settings != null && settings.TryGetValue(typeId, out state))
            {
                return state;
            }

            return NotificationState.Enabled;
        }

        /// <summary>
        /// Returns null instead of throwing when the queue is empty, so a caller can keep dequeuing
        /// until it gets null.
        /// </summary>
        public Notification Dequeue()
        {
            return Notifications.Count > 0 ? Notifications.Dequeue() : null;
        }

        /// <summary>
        /// Same null-on-empty rule as Dequeue, but the item stays in the queue.
        /// </summary>
        public Notification Peek()
        {
            return Notifications.Count > 0 ? Notifications.Peek() : null;
        }

        /// <summary>
        /// Maps a group to the localization key of its label in the settings table; a group not
        /// listed here gives null.
        /// </summary>
        public string GetNotificationGroupName(NotificationSettingsGroup groupId)
        {
            switch (groupId)
            {
                case NotificationSettingsGroup.Alliance:
                    return "forms-settings-notificationsTable-Alliance";
                case NotificationSettingsGroup.Attacts:
                    return "forms-settings-notificationsTable-Attacks";
                case NotificationSettingsGroup.MessagesAndCaravans:
                    return "forms-settings-notificationsTable-MessagesAndCaranvas";
                case NotificationSettingsGroup.Reinforcement:
                    return "forms-settings-notificationsTable-Reinforcement";
                case NotificationSettingsGroup.Sector:
                    return "forms-settings-notificationsTable-Sector";
                case NotificationSettingsGroup.Towers:
                    return "forms-settings-notificationsTable-Towers";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Folds the states of every type in the group: a Disabled state wins at once and stops the
        /// scan, otherwise any EnabledWithoutSound wins, otherwise the result is Enabled. Example:
        /// Enabled, EnabledWithoutSound, Disabled gives Disabled, while Enabled,
        /// EnabledWithoutSound gives EnabledWithoutSound. States are read from the given context's
        /// Notifications, not from this instance.
        /// </summary>
        public NotificationState GetStateForGroup(UserReadContext user, NotificationSettingsGroup group)
        {
            var notificationsInGroup = GetTypesInGroup(group);
            // A group with no types yields Enabled.
            NotificationState finalState = NotificationState.Enabled;
            foreach (var notificationId in notificationsInGroup)
            {
                var curState = user.Notifications.GetNotificationState(notificationId);
                if (curState == NotificationState.EnabledWithoutSound)
                {
                    finalState = NotificationState.EnabledWithoutSound;
                }
                else if (curState == NotificationState.Disabled)
                {
                    finalState = NotificationState.Disabled;
                    break;
                }
            }
            return finalState;
        }

        /// <summary>
        /// Returns a fresh copy, so a caller can change the list without touching the stored map; a
        /// group with no entry gives null.
        /// </summary>
        public List<NotificationTypeId> GetTypesInGroup(NotificationSettingsGroup group)
        {

            if (NotificationsDictionary.ContainsKey(group))
            {
                return NotificationsDictionary[group].ToList();
            }
            return null;
        }

        /// <summary>
        /// Each type appears in one group here; a type listed in no group is never read by
        /// GetStateForGroup.
        /// </summary>
        private void InitNotificationDictionary()
        {
            if (NotificationsDictionary == null)
            {
                NotificationsDictionary = new Dictionary<NotificationSettingsGroup, List<NotificationTypeId>>();
            }

            NotificationsDictionary.Add(NotificationSettingsGroup.Sector, new List<NotificationTypeId>
            {
                NotificationTypeId.BuildingFinished,
                NotificationTypeId.DailyQuestFinished,
                NotificationTypeId.ResearchFinished,
                NotificationTypeId.SkillFinished,
                NotificationTypeId.ResourcesConversionFinished,
                NotificationTypeId.TroopsFinished,
                NotificationTypeId.DailyQuestsRefresh,
                NotificationTypeId.LoyaltyProgramExpired,
                NotificationTypeId.AddedNewRaidLocations,
            });

            NotificationsDictionary.Add(NotificationSettingsGroup.Alliance, new List<NotificationTypeId>
            {
                NotificationTypeId.AllianceAchievementCompleted,
                NotificationTypeId.AllianceMemberAdded,
                NotificationTypeId.AllianceMemberRankChanged,
                NotificationTypeId.YouHaveBeenAcceptedToTheAlliance,
                NotificationTypeId.YouHaveBeenRemovedFromAlliance,
            });

            NotificationsDictionary.Add(NotificationSettingsGroup.MessagesAndCaravans, new List<NotificationTypeId>
            {
                NotificationTypeId.MessageReceived,
                NotificationTypeId.SomeoneHasSentHisCaravansToYou
            });

            NotificationsDictionary.Add(NotificationSettingsGroup.Reinforcement, new List<NotificationTypeId>
            {
                NotificationTypeId.DragonsArrived,
                NotificationTypeId.ReinforcementArrived,
            });

            NotificationsDictionary.Add(NotificationSettingsGroup.Attacts, new List<NotificationTypeId>
            {
                NotificationTypeId.EnemyIsComing,
                NotificationTypeId.SectorRaidSuccessful,
                NotificationTypeId.SectorReconSuccessful, 
                NotificationTypeId.RobberyAvailable,
            });

            NotificationsDictionary.Add(NotificationSettingsGroup.Towers, new List<NotificationTypeId>
            {
                NotificationTypeId.TowerAttackRepulsed,
                NotificationTypeId.TowerAttackSucessful,
                NotificationTypeId.TowerReconSucessful,                
            });
        }
    }

    /// <summary>
    /// Turns gameplay events into queued notifications and saves the user's notification settings.
    /// </summary>
    public class NotificationsWrapper : NotificationsWrapperReadOnly
    {
        public NotificationsWrapper(Users.User user, UserWrapper wrapper)
            : base(user, wrapper)
        {
        }

        /// <summary>
        /// Replaces the whole stored map with the given dictionary instance instead of merging it,
        /// and creates the data holder on the first save. SetNotificationSettingsCmd calls this
        /// after the server accepts the settings.
        /// </summary>
        public void SaveSettings(Dictionary<NotificationTypeId, NotificationState> settings)
        {
            if(GameData.UnityNotificationData == null)
                GameData.UnityNotificationData = new UnityNotificationData();

            GameData.UnityNotificationData.NotificationSettings = settings;
        }

        /// <summary>
        /// Chooses the type and text by quest category; a global mission queues the user's current
        /// global mission object rather than the quest state.
        /// </summary>
        public void QuestCompleted(QuestState state)
        {
            var quest = User.Quests[state.QuestId];

            switch (quest.CategoryId)
            {
                case QuestCategoryId.GlobalMission:
                    EnqueueNotification(
                        User.GlobalEvents.GlobalMission,
                        UiNotificationTypeId.GlobalMissionCompleted,
                        "ui-notification-globalMissionCompleted");
                    break;

                case QuestCategoryId.Daily:
                    EnqueueNotification(
                        state,
                        GetDailyQuestNotificationType(state),
                        "ui-notification-dailyQuestCompleted");
                    break;

                case QuestCategoryId.RaidStory:
                    EnqueueNotification(
                        state,
                        UiNotificationTypeId.RaidStoryCompleted,
                        "ui-notification-raidStoryMissionCompleted");
                    break;

                default:
                    EnqueueNotification(
                        state,
                        UiNotificationTypeId.QuestCompleted,
                        "ui-notification-questCompleted");
                    break;
            }
        }

        /// <summary>
        /// Finds the static daily quest description whose QuestId equals PrototypeId minus 180000,
        /// so PrototypeId 180012 matches QuestId 12. Only the Alliance kind gets its own type; a
        /// missing description or any other kind falls back to the personal type. SingleOrDefault
        /// throws if two descriptions share that QuestId.
        /// </summary>
        private UiNotificationTypeId GetDailyQuestNotificationType(QuestState state)
        {
            DailyQuestDescription description = StaticData.Current.DailyQuestData.QuestDescriptions
                    .SingleOrDefault(q => q.QuestId == state.PrototypeId - 180000);

            if (description == null)
            {
                return UiNotificationTypeId.PersonalDailyQuestCompleted;
            }

            switch (description.Kind)
            {
                case DailyQuestKind.Alliance:
                    return UiNotificationTypeId.AllianceDailyQuestCompleted;

                case DailyQuestKind.Daily:
                    return UiNotificationTypeId.PersonalDailyQuestCompleted;

                default:
                    return UiNotificationTypeId.PersonalDailyQuestCompleted;
            }
        }

        /// <summary>
        /// Queues nothing while the quest is not completed, or when the quest, its state and the
        /// selection all lack bonuses. The notification is built here so that SelectedBonuses can
        /// be attached, and the quest name fills {0} of the text.
        /// </summary>
        public void QuestAwardReceived(QuestState state, List<int> selectedBonuses)
        {
            var quest = User.Quests[state.QuestId];

            if (!User.Quests.IsCompleted(state))
            {
                return;
            }

            // A null selection and an empty one both count as no selected bonuses.
            if (quest.Bonuses == null && state.Bonuses == null && (selectedBonuses == null || !selectedBonuses.Any()))
            {
                return;
            }

            Notification notification;
            string notificationTextKey;
            switch (quest.CategoryId)
            {
                case QuestCategoryId.GlobalMission:
                    // These notifications are built against the edit context, while the generic
                    // EnqueueNotification overload uses the read context.
                    notification = new Notification<QuestState>(UserEditContext.Current, state, UiNotificationTypeId.GlobalMissionAwardReceived)
                    {
                        SelectedBonuses = selectedBonuses
                    };
                    notificationTextKey = "ui-notification-QuestAwardReceived";
                    break;

                case QuestCategoryId.Daily:
                    notification = new Notification<QuestState>(UserEditContext.Current, state, UiNotificationTypeId.DailyQuestAwardReceived)
                    {
                        SelectedBonuses = selectedBonuses
                    };
                    notificationTextKey = "ui-notification-DailyQuestAwardReceived";
                    break;

                default:
                    notification = new Notification<QuestState>(UserEditContext.Current, state, UiNotificationTypeId.QuestAwardReceived)
                    {
                        SelectedBonuses = selectedBonuses
                    };
                    notificationTextKey = "ui-notification-QuestAwardReceived";
                    break;
            }

            EnqueueNotification(notification, notificationTextKey, quest.Name);
        }

        /// <summary>
        /// The type name fills {0} of the text and the level fills {1}.
        /// </summary>
        public void BuildingCompleted(SceneObject building)
        {
            EnqueueNotification(
                    building, UiNotificationTypeId.BuildingCompleted, "ui-notification-buildingCompleted",
                    building.Type.Name, building.Level);
        }

        public void TechnologyResearchCompleted(SceneObject technology)
        {
            EnqueueNotification(
                    technology,
                    UiNotificationTypeId.TechnologyResearchCompleted,
                    "ui-notification-technologyResearchCompleted",
                    technology.Type.Name, technology.Level);
        }

        /// <summary>
        /// The skill carries only a type id, so its display name comes from the static skill data.
        /// </summary>
        public void SkillResearchCompleted(Skills.Skill skill)
        {
            var skillType = StaticData.Current.SkillData.GetSkillType(skill.TypeId);
            EnqueueNotification(
                    skill, UiNotificationTypeId.SkillResearchCompleted,
                    "ui-notification-SkillResearchCompleted",
                    skillType.Name, skill.ConstructionInfo.Level);
        }

        /// <summary>
        /// {0} is the unit type's name from static data and {1} is the order's total count.
        /// </summary>
        public void TrainingCompleted(TroopsOrder order)
        {
            var type = StaticData.GetObjectType(order.TypeId);

            EnqueueNotification(
                    order, UiNotificationTypeId.TrainingCompleted, 
                    "ui-notification-TrainingCompleted",
                    type.Name, order.TotalCount);
        }

        /// <summary>
        /// An own unit carrying troops notifies only when its order is Bunker, and any other troop
        /// order queues nothing. An own trading unit gets the returned text, and everything else,
        /// including units of other users, gets UnitArrivedBack.
        /// </summary>
        public void UnitArrivedToOwner(Unit unit)
        {
            if (unit.TroopsPayload != null && AppModel.UserId == unit.OwnerUserId)
            {
                if (unit.TroopsPayload.Order == TroopsOrderId.Bunker)
                {
                    EnqueueNotification(
                        unit, 
                        UiNotificationTypeId.UnitReturnedFromBunker, 
                        "ui-notification-UnitReturnedFromBunker");
                }
            }
            else if (unit.TradingPayload != null && AppModel.UserId == unit.OwnerUserId)
            {
                EnqueueNotification(
                        unit,
                        UiNotificationTypeId.TradingUnitReturned,
                        "ui-notification-TradingUnitReturned");
            }
            else
            {
                EnqueueNotification(
                    unit,
                    UiNotificationTypeId.UnitArrivedBack,
                    "ui-notification-UnitArrivedBack");
            }
        }

        /// <summary>
        /// Trading units split on whether the current user owns them. For troop units, the owner's
        /// listed orders are handled in the switch, each case returning. Unlisted orders and units
        /// of other users fall through to the target check. A unit with neither payload queues
        /// nothing.
        /// </summary>
        public void UnitArrivedToTarget(Unit unit)
        {
            if (unit.TradingPayload != null)
            {
                if (AppModel.UserId == unit.OwnerUserId)
                {
                    EnqueueNotification(
                        unit,
                        UiNotificationTypeId.TradingUnitArrived,
                        "ui-notification-TradingUnitArrived");
                }
                else
                {
                    EnqueueNotification(
                        unit,
                        UiNotificationTypeId.TradingUnitArrivedToMe,
                        "ui-notification-TradingUnitArrivedToMe");
                }
            }
            else
                if (unit.TroopsPayload != null)
            {
                if (AppModel.UserId == unit.OwnerUserId)
                {
                    switch (unit.TroopsPayload.Order)
                    {
                        case TroopsOrderId.Bunker:
                            EnqueueNotification(
                                    unit,
                                    UiNotificationTypeId.UnitInBunker,
                                    "ui-notification-UnitInBunker");
                            return;

                        case TroopsOrderId.Robbery:
                            EnqueueNotification(
                                    unit,
                                    UiNotificationTypeId.BattleUnitArrived,
                                    "ui-notification-BattleUnitArrived");
                            return;

                        case TroopsOrderId.Reinforcement:
                            // The text is the same either way, but a raid location target gets its
                            // own notification type.
                            UiNotificationTypeId type = unit.TargetTypeId == MapObjectTypeId.RaidLocation ?
                                UiNotificationTypeId.ReinforcementUnitArrivedToRaidLocation :
                                UiNotificationTypeId.ReinforcementUnitArrived;

                            EnqueueNotification(
                                unit,
                               type,
                                "ui-notification-ReinforcementUnitArrived");
                            return;

                        case TroopsOrderId.Intelligence:
                            EnqueueNotification(
                                unit,
                                UiNotificationTypeId.IntelligenceUnitArrived,
                                "ui-notification-IntelligenceUnitArrived");
                            return;

                        case TroopsOrderId.Occupation:
                            EnqueueNotification(
                                unit,
                                UiNotificationTypeId.BattleUnitArrived,
                                "ui-notification-BattleUnitArrived");
                            return;
                    }
                }

                // The target gets the reinforcement text for Reinforcement orders and the
                // incoming-battle text for any other order.
                if (AppModel.UserId == unit.TargetUserId)
                {
                    if (unit.TroopsPayload.Order == TroopsOrderId.Reinforcement)
                    {
                        EnqueueNotification(
                                unit,
                                UiNotificationTypeId.ReinforcementArrivedToMe,
                                "ui-notification-reinforcementArrived");
                    }
                    else
                    {
                        EnqueueNotification(
                                unit,
                                UiNotificationTypeId.BattleUnitArrivedToMe,
                                "ui-notification-BattleUnitArrivedToMe");
                    }
                }
            }
        }

        /// <summary>
        /// Reacts only to units carrying troops that another user sent at the current user.
        /// Occupation and Robbery count as an attack, Reinforcement as incoming help, and any other
        /// order queues nothing.
        /// </summary>
        public void UnitAdded(Unit unit)
        {
            if (unit.OwnerUserId == AppModel.UserId)
            {
                return;
            }

            if (unit.TroopsPayload == null)
            {
                return;
            }

            if (unit.TargetUserId == AppModel.UserId)
            {            
                if (unit.TroopsPayload.Order == TroopsOrderId.Occupation ||
                    unit.TroopsPayload.Order == TroopsOrderId.Robbery)
                {
                    EnqueueNotification(
                        unit,
                       UiNotificationTypeId.UserAttacked,
                        "ui-notification-userAttacked");
                }
                else if (unit.TroopsPayload.Order == TroopsOrderId.Reinforcement)
                {
                    EnqueueNotification(
                        unit,
                       UiNotificationTypeId.Reinforcement,
                        "ui-notification-reinforcement");
                }
            }
        }

        /// <summary>
        /// This notice and the plain ones below it carry id 0 and no format arguments.
        /// </summary>
        public void NickChanged()
        {
            EnqueueNotification(
                    UiNotificationTypeId.NickChanged,
                    "ui-notification-NickChanged");
        }

        public void AvatarChanged()
        {
            EnqueueNotification(
                    UiNotificationTypeId.AvatarChanged,
                    "ui-notification-AvatarChanged");
        }

        public void CharacterChanged()
        {
            EnqueueNotification(
                    UiNotificationTypeId.CharacterChanged,
                    "ui-notification-CharacterChanged");
        }

        /// <summary>
        /// The item id becomes the notification id.
        /// </summary>
        public void LoyalityPrizeObtained(long itemId)
        {
            EnqueueNotification(
                    itemId,
                    UiNotificationTypeId.LoyalityPrizeObtained,
                    "ui-notification-LoyalityPrizeObtained");
        }

        public void HospitalTroopsResurrected()
        {
            EnqueueNotification(
                    UiNotificationTypeId.TroopsResurrected,
                    "ui-notification-HospitalTroopsResurrected");
        }

        public void AntigenSent()
        {
            EnqueueNotification(
                    UiNotificationTypeId.AntigenSent,
                    "ui-notification-AntigenSent");
        }

        /// <summary>
        /// Built directly so that the achievement type can be carried on a notification with id 0.
        /// </summary>
        public void AllianceAchievementBonusReceived(Achievements.AllianceAchievementTypeId typeId)
        {
            var notification = new Notification(0, UiNotificationTypeId.AllianceAchievementBonusReceived)
            {
                AllianceAchievementTypeId = typeId
            };
            EnqueueNotification(notification, "ui-notification-AllianceAchievementBonusReceived");
        }

        public void TradingUnitSent()
        {
            EnqueueNotification(
                    UiNotificationTypeId.TradingUnitSent,
                    "ui-notification-TradingUnitSent");
        }

        public void MineResourcesCollected() {
            EnqueueNotification(
                    UiNotificationTypeId.MineResourcesCollected,
                    "ui-notification-MineResourcesCollected");
        }

        public void TroopsMutated() {
            EnqueueNotification(
                    UiNotificationTypeId.TroopsMutated,
                    "ui-notification-TroopsMutated");
        }

        /// <summary>
        /// The amount fills {0} of the text.
        /// </summary>
        public void GoldMoneyAdded(int goldMoneyCount) {
            EnqueueNotification(
                    UiNotificationTypeId.GoldMoneyAdded,
                    "ui-notification-crystallsCount", goldMoneyCount);
        }

        public void FinishConversionJob()
        {
            EnqueueNotification(
                    UiNotificationTypeId.FinishConversionJob,
                    "ui-notification-finishConversionJob");
        }

        /// <summary>
        /// A positive GoldMoney picks the crystals variant; null resources or zero gold pick the
        /// general one. In both cases the given Resources, even when null, is stored on the
        /// notification and the tower id becomes its id.
        /// </summary>
        public void ResourcesSentOnTower(long towerId, Resources resources) {
            if (resources != null && resources.GoldMoney > 0) {
                EnqueueNotification(new Notification(towerId, UiNotificationTypeId.GoldMoneySentOnTower) { Resources = resources},
                        "ui-notification-CrystalsSentOnTower");
            } else {
                EnqueueNotification(new Notification(towerId, UiNotificationTypeId.ResourcesSentOnTower) { Resources = resources },
                        "ui-notification-ResourcesSentOnTower");
            }
        }

        /// <summary>
        /// Only two message types notify. A battle report notifies only when someone else fought at
        /// a tower location of the current user, and an AttackerUserId below zero selects the
        /// Morgana variant.
        /// </summary>
        public void MessageReceived(Message message)  {
            if (message.Body.TypeId == MessageTypeId.BattleResult) {
                BattleResult result = message.Body.BattleResult;
                if (result.AttackerUserId == AppModel.UserId) { // the reports i sent
                    return;
                }

                // Only a negative SectorUserId goes on, and its negation keys LocationNotes, so
                // -42 reads LocationNotes[42].
                if (result.SectorUserId >= 0) {
                    return;
                }

                var note = AppModel.LocationNotes[-result.SectorUserId];
                if (!note.IsTower) {
                    return;
                }
                
                if (result.AttackerUserId < 0) { // Morgana attacked my emitter
                    EnqueueNotification(
                            message,
                            UiNotificationTypeId.MorganaAttacksEmitter,
                            "ui-notification-MorganaAttacksEmitter");
                } else { // some other regular user attacked my emitter
                    EnqueueNotification(
                            message,
                            UiNotificationTypeId.PlayerAttacksEmitter,
                            "ui-notification-PlayerAttacksEmitter");
                }
            }


            if (message.Body.TypeId == MessageTypeId.AllianceRequestAccepted) {
                EnqueueNotification(
                        UiNotificationTypeId.AllianceRequestAccepted,
                        "ui-notification-AllianceRequestAccepted");
            }
        }


        /// <summary>
        /// The resource block and the VIP block are checked independently, so an item carrying both
        /// kinds of data can queue two notices. A bought resource item gets a purchase notice,
        /// while one that was not bought notifies only when it holds gold, with the amount as {0}.
        /// </summary>
        public void ItemActivated(BlackMarketItem item, bool itemBuyed) {
            if (item.ResourcesData != null) {
                if (itemBuyed) {
                    EnqueueNotification(
                            item.Id,
                            UiNotificationTypeId.ItemWasBoughtAndActivated,
                            "ui-notification-ResItemWasBought");
                } else if (item.ResourcesData.Resources.GoldMoney > 0) {
                    EnqueueNotification(
                            UiNotificationTypeId.GoldMoneyAdded,
                            "ui-notification-crystallsCount", item.ResourcesData.Resources.GoldMoney);
                }
            }

            if (item.VipActivatorData != null) {
                if (itemBuyed)
                {
                    EnqueueNotification(
                            item.Id,
                            UiNotificationTypeId.BlackMarketItemBought,
                            "ui-notification-BlackMarketItemWasBought");
                }
                
            }
        }

        /// <summary>
        /// An unknown type id queues nothing; otherwise the type id becomes the notification id,
        /// {0} is the type name and {1} is the count.
        /// </summary>
        public void BlackMarketTroopsBought(int typeId, int count)
        {
            var objectType = StaticData.GetObjectType(typeId);
            if (objectType != null)
            {
                EnqueueNotification(
                    typeId,
                    UiNotificationTypeId.BlackMarketUnitWasBought,
                    "ui-notification-BlackMarketUnitBought", objectType.Name, count);
            }
        }

        /// <summary>
        /// The item id is looked up as an object type and also becomes the notification id; {0} is
        /// its name and {1} is the count.
        /// </summary>
        public void BlackMarketDrawingBought(int itemId, int count)
        {
            var objectType = StaticData.GetObjectType(itemId);
            if (objectType != null)
            {
                EnqueueNotification(
                    itemId,
                    UiNotificationTypeId.BlackMarketDrawingWasBought,
                    "ui-notification-BlackMarketDrawingBought", objectType.Name, count);
            }
        }

        /// <summary>
        /// Whenever a skin type is given, its id becomes the notification id.
        /// </summary>
        public void BlackMarketSkinActivated(SectorSkinType skinType, bool itemBuyed)
        {
            if (skinType != null)
            {
                EnqueueNotification(
                    skinType.Id,
                    UiNotificationTypeId.BlackMarketSkinWasBought,
                    "ui-notification-BlackMarketSkinWasBought");
            }
        }

        /// <summary>
        /// This boost and the extra-users boost below share the generic purchase text and carry id
        /// 0.
        /// </summary>
        public void BlackMarketCaravanBoostBought(CaravansCapacityBoostType boostType)
        {
            if (boostType != null)
            {
                    EnqueueNotification(
                        UiNotificationTypeId.BlackMarketCaravansBoostWasBought,
                        "ui-notification-BlackMarketItemWasBought");
            }
        }

        public void BlackMarketExtraUsersBought(ExtraFavoriteUsersBoostType boostType)
        {
            if (boostType != null)
            {
                    EnqueueNotification(
                        UiNotificationTypeId.BlackMarketExtraUsersWasBought,
                        "ui-notification-BlackMarketItemWasBought");
            }
        }

        public void BlackMarketSkillPoinsBought(int count)
        {
            EnqueueNotification(
                        UiNotificationTypeId.BlackMarketSkillPointWasBought,
                        "ui-notification-BlackMarketItemWasBought");
        }

        public void BlackMarketItemBought(BlackMarketItem item)
        {
            if (item != null)
            {
                EnqueueNotification(
                    item.Id,
                    UiNotificationTypeId.BlackMarketItemBought,
                    "ui-notification-BlackMarketItemWasBought");
            }
        }

        public void AllianceInviteSent()
        {
            EnqueueNotification(
                    UiNotificationTypeId.AllianceInviteSent,
                    "ui-notification-AllianceInviteSent");
        }

        public void AcceptAllianceInvitation()
        {
            EnqueueNotification(
                    UiNotificationTypeId.AllianceInvitationAccepted,
                    "ui-notification-AllianceInvitationAccepted");
        }

        /// <summary>
        /// Overload chain: calls without an id use 0, calls with an object wrap it in a typed
        /// Notification, and all of them end in the overload that takes a Notification.
        /// </summary>
        public void EnqueueNotification(UiNotificationTypeId typeId, string localicationKey, params object[] objects)
        {
            EnqueueNotification(0, typeId, localicationKey, objects);
        }

        public void EnqueueNotification(long id, UiNotificationTypeId typeId, string localicationKey, params object[] objects)
        {
            var notification = new Notification(id, typeId);
            EnqueueNotification(notification, localicationKey, objects);
        }

        /// <summary>
        /// T must be an updatable class, and the typed notification is built against the current
        /// read context.
        /// </summary>
        public void EnqueueNotification<T>(T obj, UiNotificationTypeId typeId, string localicationKey, params object[] objects) where T : class, IUpdatable<T>
        {
            var notification = new Notification<T>(UserReadContext.Current, obj, typeId);
            EnqueueNotification(notification, localicationKey, objects);
        }

        /// <summary>
        /// The key is localized first, and the text goes through string.Format only when arguments
        /// are given, so without arguments a text containing literal braces is used unchanged.
        /// Example: the text "{0} reached level {1}" with ("Farm", 3) becomes "Farm reached level
        /// 3".
        /// </summary>
        public void EnqueueNotification(Notification notification, string localicationKey, params object[] objects)
        {
            var text = Assets.Model.Common.Localization.Localizer.Instance.Localize(localicationKey);

            notification.Message = objects == null || objects.Length == 0
                    ? text
                    : string.Format(text, objects);

            // Message is set before queuing, so NotificationAdded listeners that read the queue
            // see the finished text.
            Notifications.Enqueue(notification);
            NotificationAdded.Enqueue();
        }
    }
}
