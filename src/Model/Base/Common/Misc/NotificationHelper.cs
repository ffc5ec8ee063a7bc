/*
 * Decides how UI notifications look and what clicking them does, and gates loyalty notifications
 * until certain forms and popups have been seen. For a click, ClickNotification switches on the
 * type id, pulls the typed reference out of the notification with the Get*Ref helpers, and opens a
 * form; battle cases go through OpenUnitReport and then OpenReport, which resolves a message id
 * and opens the battle result form. For gating, the Set*Conditions builders produce dictionaries
 * whose entries all start false, keyed by the int value of a form or popup type.
 * SatisfyNotificationCondition flips entries in the main scene context's dictionaries to true, and
 * CheckConditionsForNotificationsDisplay reads them together with the currently open form and
 * popup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.Model.Gameplay.Misc;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Messages.Data;
using Assets.Model.Gameplay.Skills;
using Assets.Model.Gameplay.Users.Notes;
using Assets.Model.Gameplay.Units;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Vip;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Controls.NotificationPopup;
using Assets.ViewModel.Base.Forms.BlackMarket;
using Assets.ViewModel.Base.Forms.CommandCenter;
using Assets.ViewModel.Base.Forms.DailyQuests;
using Assets.ViewModel.Forms.SideMissions;
using Assets.ViewModel.Base.Forms.MailForm;
using Assets.ViewModel.Base.Forms.Questinfo;


namespace Assets.Model.Base.Common.Misc
{

    public static class NotificationHelper
    {

        /// <summary>
        /// Forms tracked by SetFormConditionsForNotificationsDisplay, each becoming one dictionary
        /// key. The field is public and writable; if it is null the builder returns an empty
        /// dictionary. Entries must be distinct, because the builder uses Dictionary.Add, which
        /// throws on a repeated key.
        /// </summary>
        public static FormType[] FormConditionsForLoyaltyNotifications = { FormType.AggressivePacksForm, FormType.AggressivePackItemsForm, FormType.NewsForm };
        /// <summary>
        /// Popups tracked by SetPopupConditionsForNotificationsDisplay, under the same rules as the
        /// form list above: null gives an empty dictionary, and entries must be distinct.
        /// </summary>
        public static PopupType[] PopupConditionsForLoyaltyNotifications = { PopupType.VipLevelUpPopup };

        /// <summary>
        /// Type ids that CheckIfIsClickable reports as clickable. ClickNotification has a case for
        /// every entry here, so an id added here without a matching case there would look clickable
        /// but do nothing when clicked.
        /// </summary>
        public static UiNotificationTypeId[] ClickableNotifications = new[]
        {
            UiNotificationTypeId.ReinforcementWasSentToMe,
            UiNotificationTypeId.AttackWasSentToMe,
            UiNotificationTypeId.ReinforcementArrivedToMe,
            UiNotificationTypeId.BattleUnitArrivedToMe,
            UiNotificationTypeId.BattleUnitArrived,
            UiNotificationTypeId.IntelligenceUnitArrived,
            UiNotificationTypeId.MorganaAttacksEmitter,
            UiNotificationTypeId.PlayerAttacksEmitter,
            UiNotificationTypeId.TradingUnitArrived,
            UiNotificationTypeId.TradingUnitArrivedToMe,
            UiNotificationTypeId.QuestCompleted,
            UiNotificationTypeId.PersonalDailyQuestCompleted,
            UiNotificationTypeId.AllianceDailyQuestCompleted,
            UiNotificationTypeId.ReinforcementUnitArrivedToRaidLocation,
            UiNotificationTypeId.StaticBonusItemReceived,
        };

        /// <summary>
        /// Linear scan over ClickableNotifications; any id not in the array, including one added to
        /// the enum later, gives false.
        /// </summary>
        public static bool CheckIfIsClickable(UiNotificationTypeId notificationTypeId)
        {
            for (int i = 0; i < ClickableNotifications.Length; i++)
            {
                if (ClickableNotifications[i] == notificationTypeId)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Members take implicit values from 0 in declaration order, and GetDescriptionIconIndex
        /// returns those values as plain ints. Inserting or reordering members therefore changes
        /// the index returned for existing notification types. For example Resources is 0,
        /// BattleArrived is 1, TroopsMutatated is 13 and RaidSideMission is 17.
        /// </summary>
        private enum DescriptionIcon
        {
            Resources,
            BattleArrived,
            Reinforcement,
            Attack,
            NickChanged,
            ItemActivated,
            UnitReturnedBack,
            Bunker,
            Antigen,
            Morgana,
            GoldMoney,
            Intelligence,
            TroopsResurected,
            TroopsMutatated,
            TroopsReturnedFromBunker,
            Alliance,
            GlobalMission,
            RaidSideMission,
        }

        /// <summary>
        /// Maps a type id to a DescriptionIcon and returns its int value. Ids with no case keep the
        /// initial Resources value, so they get index 0, the same as trading notifications. Tracing
        /// one case: BattleUnitArrived sets BattleArrived, returning 1. Likewise
        /// GlobalMissionCompleted, PvpQuestCompleted and TournamentCompleted all return 16.
        /// </summary>
        public static int GetDescriptionIconIndex(UiNotificationTypeId notificationTypeId)
        {
            var iconType = DescriptionIcon.Resources;
            switch (notificationTypeId)
            {
                case UiNotificationTypeId.TradingUnitArrivedToMe:
                case UiNotificationTypeId.TradingUnitArrived:
                case UiNotificationTypeId.TradingUnitSent:
                case UiNotificationTypeId.ResourcesSentOnTower:
                    iconType = DescriptionIcon.Resources;
                    break;
                case UiNotificationTypeId.BattleUnitArrivedToMe:
                case UiNotificationTypeId.BattleUnitArrived:
                    iconType = DescriptionIcon.BattleArrived;
                    break;
                case UiNotificationTypeId.ReinforcementUnitArrived:
                case UiNotificationTypeId.ReinforcementUnitArrivedToRaidLocation:
                case UiNotificationTypeId.ReinforcementWasSentToMe:
                case UiNotificationTypeId.ReinforcementArrivedToMe:
                    iconType = DescriptionIcon.Reinforcement;
                    break;
                case UiNotificationTypeId.AllianceInviteSent:
                case UiNotificationTypeId.AllianceInvitationAccepted:
                case UiNotificationTypeId.AllianceRequestAccepted:
                    iconType = DescriptionIcon.Alliance;
                    break;
                case UiNotificationTypeId.AttackWasSentToMe:
                case UiNotificationTypeId.PlayerAttacksEmitter:
                    iconType = DescriptionIcon.Attack;
                    break;
                case UiNotificationTypeId.NickChanged:
                    iconType = DescriptionIcon.NickChanged;
                    break;
                case UiNotificationTypeId.UnitArrivedBack:
                    iconType = DescriptionIcon.UnitReturnedBack;
                    break;
                case UiNotificationTypeId.UnitInBunker:
                    iconType = DescriptionIcon.Bunker;
                    break;
                case UiNotificationTypeId.UnitReturnedFromBunker:
                    iconType = DescriptionIcon.TroopsReturnedFromBunker;
                    break;
                case UiNotificationTypeId.AntigenSent:
                    iconType = DescriptionIcon.Antigen;
                    break;
                case UiNotificationTypeId.MorganaAttacksEmitter:
                    iconType = DescriptionIcon.Morgana;
                    break;
                case UiNotificationTypeId.GoldMoneySentOnTower:
                case UiNotificationTypeId.GoldMoneyAdded:
                case UiNotificationTypeId.BlackMarketUnitWasBought:
                case UiNotificationTypeId.BlackMarketDrawingWasBought:
                case UiNotificationTypeId.BlackMarketSkinWasBought:
                case UiNotificationTypeId.BlackMarketCaravansBoostWasBought:
                case UiNotificationTypeId.BlackMarketSkillPointWasBought:
                case UiNotificationTypeId.BlackMarketExtraUsersWasBought:
                case UiNotificationTypeId.BlackMarketItemBought:
                    iconType = DescriptionIcon.GoldMoney;
                    break;
                case UiNotificationTypeId.IntelligenceUnitArrived:
                case UiNotificationTypeId.IntelligenceUnitArrivedToUser:
                    iconType = DescriptionIcon.Intelligence;
                    break;
                case UiNotificationTypeId.TroopsResurrected:
                    iconType = DescriptionIcon.TroopsResurected;
                    break;
                case UiNotificationTypeId.TroopsMutated:
                    iconType = DescriptionIcon.TroopsMutatated;
                    break;
                case UiNotificationTypeId.GlobalMissionCompleted:
                case UiNotificationTypeId.PvpQuestCompleted:
                case UiNotificationTypeId.TournamentCompleted:
                    iconType = DescriptionIcon.GlobalMission;
                    break;
                case UiNotificationTypeId.RaidStoryCompleted:
                    iconType = DescriptionIcon.RaidSideMission;
                    break;
            }
            return (int)iconType;
        }

        /// <summary>
        /// Selects which content layout a notification uses: a reward layout or the general
        /// information layout.
        /// </summary>
        public enum NotificationContentType
        {
            QuestReward,
            VariaNotificationInfo,
        }

        /// <summary>
        /// Reward and award ids, plus ItemActivated and LoyalityPrizeObtained, give QuestReward.
        /// Every other id, including unknown ones, falls to the default and gives
        /// VariaNotificationInfo.
        /// </summary>
        public static NotificationContentType GetContentType(UiNotificationTypeId notificationTypeId)
        {
            switch (notificationTypeId)
            {
                case UiNotificationTypeId.PvpQuestAwardReceived:
                case UiNotificationTypeId.SessionChestReceived:
                case UiNotificationTypeId.QuestAwardReceived:
                case UiNotificationTypeId.GlobalMissionAwardReceived:
                case UiNotificationTypeId.DailyQuestAwardReceived:
                case UiNotificationTypeId.ItemActivated:
                case UiNotificationTypeId.LoyalityPrizeObtained:
                case UiNotificationTypeId.TournamentAwardReceived:
                    return NotificationContentType.QuestReward;
                default:
                    return NotificationContentType.VariaNotificationInfo;
            }
        }

        /// <summary>
        /// Reads the current user's note from AppModel.UserNotes, looked up by AppModel.UserId.
        /// PhotoUrl takes precedence over SectorAvatar whenever it is non-null, and the chosen
        /// string is parsed as an int. If neither is set or parsing fails, the result is 0.
        /// Example: PhotoUrl "12" gives 12. A PhotoUrl that is not a number gives 0 even when
        /// SectorAvatar holds a number, because SectorAvatar is only consulted when PhotoUrl is
        /// null.
        /// </summary>
        public static int GetUserAvatarId()
        {
            UserNote userNote = AppModel.UserNotes[AppModel.UserId];
            string photoUrlOrAvatar = null;
            if (userNote.PhotoUrl != null)
            {
                photoUrlOrAvatar = userNote.PhotoUrl;
            }
            else if (userNote.SectorAvatar != null)
            {
                photoUrlOrAvatar = userNote.SectorAvatar;
            }

            int userAvatarId;
            return photoUrlOrAvatar != null && int.TryParse(photoUrlOrAvatar, out userAvatarId)
                       ? userAvatarId
                       : 0;
        }

        /// <summary>
        /// Finds the newest matching report for a moving unit and opens it in the battle result
        /// form. A null unit ref returns immediately without opening anything. The Military adviser
        /// selects the battle report search; any other adviser selects the trade report search. The
        /// id is copied out of the using block, so OpenReport runs only after the read context has
        /// been disposed.
        /// </summary>
        public static void OpenUnitReport(UserRef<Unit> unitRef, AdviserTypeId adviserTypeId)
        {
            if (unitRef.IsNull)
            {
                return;
            }

            long? reportId = null;

            using (UserReadContext user = AppModel.ReadUser())
            {
                Unit unit = unitRef.Get(user);
                // Units whose troops payload carries the Bunker order end the lookup here, so no
                // report form opens for them.
                if (unit.TroopsPayload != null && unit.TroopsPayload.Order == TroopsOrderId.Bunker)
                {
                    return;
                }
                // A null report leaves reportId null, and OpenReport then opens nothing.
                Message report = adviserTypeId == AdviserTypeId.Military ? GetBattleReport(user, unit) : GetTradingReport(user, unit);

                if (report != null)
                {
                    reportId = report.Header.Id;
                }
            }

            OpenReport(reportId);
        }

        /// <summary>
        /// Filters Military adviser reports that have a battle result. A report matches when the
        /// unit's owner was the attacker or the defender, or when the report's sector owner is the
        /// unit's target. The match with the latest BattleResult.Time wins; with no match the
        /// result is null.
        /// </summary>
        private static Message GetBattleReport(UserReadContext user, Unit unit)
        {
            return user.Messages.GetAdviserReports(AdviserTypeId.Military)
                .Where(m => m.Body.BattleResult != null 
                    && (m.Body.BattleResult.AttackerUserId == unit.OwnerUserId || m.Body.BattleResult.DefenderUserId == unit.OwnerUserId 
                    || m.Body.BattleResult.SectorUserId == unit.TargetUserId))
                .OrderByDescending(m => m.Body.BattleResult.Time).FirstOrDefault();
        }

        /// <summary>
        /// Takes Trade adviser reports that carry resources and returns the first one sent to the
        /// unit's target user. The order comes from GetAdviserReports and is not sorted here. Null
        /// is returned when nothing matches.
        /// </summary>
        private static Message GetTradingReport(UserReadContext user, Unit unit)
        {
            return user.Messages.GetAdviserReports(AdviserTypeId.Trade)
                .Where(m => m.Body.Resources != null).FirstOrDefault(r => r.Body.UserIdTo == unit.TargetUserId);
        }

        /// <summary>
        /// Variant for notifications that already reference a report message. It resolves the
        /// message id inside a read context and passes it to OpenReport. A null ref returns early,
        /// and a report that resolves to null leaves the id null.
        /// </summary>
        public static void OpenUnitReport(UserRef<Message> reportRef, AdviserTypeId adviserTypeId)
        {
            if (reportRef.IsNull)
            {
                return;
            }
            long? reportId = null;

            using (UserReadContext user = AppModel.ReadUser())
            {
                Message report = reportRef.Get(user);

                if (report != null)
                {
                    reportId = report.Header.Id;
                }
            }

            OpenReport(reportId);
        }

        /// <summary>
        /// Does nothing when the battle result form is already current and showing the same message
        /// id, so repeated clicks do not stack identical forms. A null id also opens nothing; in
        /// that case the equality check cannot match either, since a value compared with a null
        /// nullable is false.
        /// </summary>
        private static void OpenReport(long? reportId)
        {
            var currentForm = AppViewModel.Forms.CurrentForm;
            if (currentForm != null && currentForm.Type == FormType.BattleResultForm)
            {
                var state = currentForm.CurrentContextState as BattleResultContext.State;
                if (state != null && state.MessageId == reportId)
                {
                    return;
                }
            }
            if (reportId != null)
            {
                AppViewModel.Forms.Open(FormType.BattleResultForm, new BattleResultContext.State
                {
                    MessageId = reportId.Value
                });
            }
        }

        /// <summary>
        /// Opens quest info for the referenced quest state; a null reference is ignored.
        /// </summary>
        public static void OpenQuestInfo(UserRef<QuestState> questStateRef)
        {
            if (questStateRef.IsNull)
            {
                return;
            }
            AppViewModel.Forms.Open(FormType.QuestInfoForm, new QuestInfoContext.State(questStateRef));
        }


        /// <summary>
        /// Returns the default UserRef unless the notification is a
        /// Notification&lt;SceneObject&gt;. A null notification also fails the `is` test, so it
        /// gets the default rather than an exception.
        /// </summary>
        public static UserRef<SceneObject> GetSoRef(Notification notification)
        {
            if (!(notification is Notification<SceneObject>))
            {
                return default(UserRef<SceneObject>);
            }
            var soNotification = (Notification<SceneObject>)notification;
            return soNotification.Object;
        }

        /// <summary>
        /// Same pattern as GetSoRef, for skill notifications.
        /// </summary>
        public static UserRef<Skill> GetSkillRef(Notification notification)
        {
            if (!(notification is Notification<Skill>))
            {
                return default(UserRef<Skill>);
            }
            var soNotification = (Notification<Skill>) notification;
            return soNotification.Object;
        }

        /// <summary>
        /// Same pattern, for quest-state notifications. Both ClickNotification and GetQuestIconType
        /// rely on it.
        /// </summary>
        public static UserRef<QuestState> GetQuestStateRef(Notification notification)
        {
            if (!(notification is Notification<QuestState>))
            {
                return default(UserRef<QuestState>);
            }
            var soNotification = (Notification<QuestState>) notification;
            return soNotification.Object;
        }

        /// <summary>
        /// Same pattern, for report-message notifications. ClickNotification feeds its result into
        /// OpenUnitReport.
        /// </summary>
        public static UserRef<Message> GetMessageRef(Notification notification)
        {
            if (!(notification is Notification<Message>))
            {
                return default(UserRef<Message>);
            }
            var soNotification = (Notification<Message>)notification;
            return soNotification.Object;
        }

        /// <summary>
        /// Unlike the other getters, this one uses a direct cast with no type test. Callers must
        /// pass a Notification&lt;TroopsOrder&gt;; any other notification type throws
        /// InvalidCastException.
        /// </summary>
        public static UserRef<TroopsOrder> GetOrderRef(Notification notification)
        {
            var soNotification = (Notification<TroopsOrder>)notification;
            return soNotification.Object;
        }

        /// <summary>
        /// Chooses the icon category for the info popup. A null notification, or an id with no
        /// case, gives null. Most movement, trade, purchase and alliance ids share the VariaTypes
        /// category. QuestCompleted is the only case that needs the user context, because its
        /// category depends on the quest's own data.
        /// </summary>
        public static NotificationInfoContext.NotificationIconType? GetNotificationIconType(UserReadContext user, Notification notification)
        {
            if (notification == null)
            {
                return null;
            }
            switch (notification.TypeId)
            {
                case UiNotificationTypeId.GlobalMissionCompleted:
                case UiNotificationTypeId.RaidStoryCompleted:
                case UiNotificationTypeId.TradingUnitArrivedToMe:
                case UiNotificationTypeId.TradingUnitArrived:
                case UiNotificationTypeId.TradingUnitReturned:
                case UiNotificationTypeId.TradingUnitSent:
                case UiNotificationTypeId.BattleUnitArrivedToMe:
                case UiNotificationTypeId.BattleUnitArrived:
                case UiNotificationTypeId.ReinforcementUnitArrived:
                case UiNotificationTypeId.ReinforcementUnitArrivedToRaidLocation:
                case UiNotificationTypeId.IntelligenceUnitArrived:
                case UiNotificationTypeId.IntelligenceUnitArrivedToUser:
                case UiNotificationTypeId.UnitInBunker:
                case UiNotificationTypeId.UnitReturnedFromBunker:
                case UiNotificationTypeId.ReinforcementWasSentToMe:
                case UiNotificationTypeId.AttackWasSentToMe:
                case UiNotificationTypeId.NickChanged:
                case UiNotificationTypeId.TroopsResurrected:
                case UiNotificationTypeId.ReinforcementArrivedToMe:
                case UiNotificationTypeId.UnitArrivedBack:
                case UiNotificationTypeId.MorganaAttacksEmitter:
                case UiNotificationTypeId.PlayerAttacksEmitter:
                case UiNotificationTypeId.AntigenSent:
                case UiNotificationTypeId.ResourcesSentOnTower:
                case UiNotificationTypeId.GoldMoneySentOnTower:
                case UiNotificationTypeId.GoldMoneyAdded:
                case UiNotificationTypeId.TroopsMutated:
                case UiNotificationTypeId.BlackMarketUnitWasBought:
                case UiNotificationTypeId.BlackMarketDrawingWasBought:
                case UiNotificationTypeId.BlackMarketSkinWasBought:
                case UiNotificationTypeId.BlackMarketCaravansBoostWasBought:
                case UiNotificationTypeId.BlackMarketSkillPointWasBought:
                case UiNotificationTypeId.BlackMarketExtraUsersWasBought:
                case UiNotificationTypeId.BlackMarketItemBought:
                case UiNotificationTypeId.AllianceInviteSent:
                case UiNotificationTypeId.AllianceInvitationAccepted:
                case UiNotificationTypeId.AllianceRequestAccepted:
                case UiNotificationTypeId.MineResourcesCollected:
                case UiNotificationTypeId.PvpQuestCompleted:
                case UiNotificationTypeId.TournamentCompleted:
                    return NotificationInfoContext.NotificationIconType.VariaTypes;
                case UiNotificationTypeId.VipActivatorUsed:
                    return NotificationInfoContext.NotificationIconType.VipActivators;
                case UiNotificationTypeId.AvatarChanged:
                    return NotificationInfoContext.NotificationIconType.UserAvatar;
                case UiNotificationTypeId.BuildingCompleted:
                case UiNotificationTypeId.TechnologyResearchCompleted:
                case UiNotificationTypeId.TrainingCompleted:
                    return NotificationInfoContext.NotificationIconType.Object;
                case UiNotificationTypeId.PersonalDailyQuestCompleted:
                case UiNotificationTypeId.AllianceDailyQuestCompleted:
                    return NotificationInfoContext.NotificationIconType.DailyQuest;
                case UiNotificationTypeId.QuestCompleted:
                    // Delegates to GetQuestIconType, which can still return null when the
                    // notification carries no quest-state reference.
                    return GetQuestIconType(user, notification);
                case UiNotificationTypeId.SkillResearchCompleted:
                    return NotificationInfoContext.NotificationIconType.Skill;
                case UiNotificationTypeId.AllianceMissionStarted:
                    return NotificationInfoContext.NotificationIconType.AllianceMission;
                case UiNotificationTypeId.StaticBonusItemReceived:
                    return NotificationInfoContext.NotificationIconType.StaticBonus;
                case UiNotificationTypeId.FinishConversionJob:
                    return NotificationInfoContext.NotificationIconType.ResourceConversion;
                case UiNotificationTypeId.SuccesfulTeleportation:
                case UiNotificationTypeId.UnsuccesfulTeleportation:
                    return NotificationInfoContext.NotificationIconType.Teleportation;
                case UiNotificationTypeId.GemActivated:
                    return NotificationInfoContext.NotificationIconType.Gems;
                case UiNotificationTypeId.TournamentBonusCoeffChanged:
                    return NotificationInfoContext.NotificationIconType.Tournament;
                case UiNotificationTypeId.FreeGiftsSent:
                    return NotificationInfoContext.NotificationIconType.FreeGifts;
            }
            return null;
        }


        /// <summary>
        /// Returns null when the notification holds no quest-state reference. Otherwise two
        /// specific prototype ids get fixed categories, and all other quests choose between Quest
        /// and Reward based on their completion requirements.
        /// </summary>
        public static NotificationInfoContext.NotificationIconType? GetQuestIconType(UserReadContext user, Notification notification)
        {
            UserRef<QuestState> questStateRef = GetQuestStateRef(notification);

            if (questStateRef.IsNull)
            {
                return null;
            }

            QuestState questState = questStateRef.Get(user);


            List<QuestCompletion> completions = questState.Completions;
            // Only the first completion is inspected. A null list, or a first completion with no
            // building, troop or technology requirement, counts as without completions. A non-null
            // list must have at least one element, since element 0 is read unconditionally.
            // Example: a first completion with ByBuilding set gives Reward; a null list gives
            // Quest.
            bool withoutCompletions = (completions == null || (completions[0].ByBuilding == null && completions[0].ByTroops == null && completions[0].ByTechnology == null));
            switch (questState.PrototypeId)
            {
                case 220000: // gem chest quest 
                    return NotificationInfoContext.NotificationIconType.GemChest;
                case 220001: // gem quest 
                    return NotificationInfoContext.NotificationIconType.Gems;
                default:
                    return withoutCompletions ? NotificationInfoContext.NotificationIconType.Quest : NotificationInfoContext.NotificationIconType.Reward;
            }
        }

        /// <summary>
        /// Opens the command center directly on the moving-units tab; used for incoming
        /// reinforcement and attack notifications.
        /// </summary>
        private static void OpenCommandCenter()
        {
            AppViewModel.Forms.Open(FormType.CommandCenter, new CommandCenterContext.State
            {
                TabToOpen = CommandCenterContext.Tab.MovingUnits,
            });
        }

        /// <summary>
        /// Asks SideMissionContext for the current story and step, then opens the side mission form
        /// positioned at them.
        /// </summary>
        private static void OpenSideMissionsForm()
        {
            int storyId;
            int stepId;
            SideMissionContext.GetCurrentStory(out storyId, out stepId);
            AppViewModel.Forms.Open(FormType.SideMissionForm, new SideMissionContext.State
            {
                StoryId = storyId,
                StepId = stepId
            });
        }


        /// <summary>
        /// Performs the click action for a notification. A null notification, or an id with no
        /// case, does nothing. Battle-style ids open the report referenced by the notification's
        /// message. Trade arrivals open the mail form's social reports tab rather than one specific
        /// report. Daily quest ids open the daily quests form on the matching kind.
        /// </summary>
        public static void ClickNotification(Notification notification)
        {
            if (notification == null)
            {
                return;
            }
            switch (notification.TypeId)
            {
                case UiNotificationTypeId.ReinforcementWasSentToMe:
                case UiNotificationTypeId.AttackWasSentToMe:
                    OpenCommandCenter();
                    break;
                case UiNotificationTypeId.BattleUnitArrivedToMe:
                case UiNotificationTypeId.BattleUnitArrived:
                case UiNotificationTypeId.ReinforcementUnitArrivedToRaidLocation:
                case UiNotificationTypeId.IntelligenceUnitArrived:
                case UiNotificationTypeId.ReinforcementArrivedToMe:
                case UiNotificationTypeId.MorganaAttacksEmitter:
                case UiNotificationTypeId.PlayerAttacksEmitter:
                    // If the notification is not a message notification, this yields the default
                    // reference, and the null check in OpenUnitReport then stops before any form
                    // opens.
                    UserRef<Message> reportRef = GetMessageRef(notification);
                    OpenUnitReport(reportRef, AdviserTypeId.Military);
                    break;
                case UiNotificationTypeId.TradingUnitArrivedToMe:
                case UiNotificationTypeId.TradingUnitArrived:
                    AppViewModel.Forms.Open(FormType.MailForm, new MailContext.State
                    {
                        Tab = MailContext.Tabs.SocialReports,
                    });
                    break;
                case UiNotificationTypeId.QuestCompleted:
                    UserRef<QuestState> questRef = GetQuestStateRef(notification);
                    OpenQuestInfo(questRef);
                    break;
                case UiNotificationTypeId.PersonalDailyQuestCompleted:
                    AppViewModel.Forms.Open(FormType.DailyQuestsForm, new DailyQuestsContext.State
                    {
                        Type = DailyQuestKind.Daily
                    });
                    break;
                case UiNotificationTypeId.AllianceDailyQuestCompleted:
                    AppViewModel.Forms.Open(FormType.DailyQuestsForm, new DailyQuestsContext.State
                    {
                        Type = DailyQuestKind.Alliance
                    });
                    break;
                case UiNotificationTypeId.RaidStoryCompleted:
                    OpenSideMissionsForm();
                    break;
                case UiNotificationTypeId.StaticBonusItemReceived:
                    AppViewModel.Forms.Open(FormType.BlackMarketForm, new BlackMarketContext.State
                    {
                        TabToOpen = BlackMarketContext.Tab.OwnItems
                    });
                    break;
            }
        }

        /// <summary>
        /// Builds the form gate used before loyalty notifications may display. The result is empty
        /// when the app is inactive, on the very first sign-in, or when the tracked array is null;
        /// an empty dictionary imposes no form requirement in
        /// CheckConditionsForNotificationsDisplay.
        /// </summary>
        public static Dictionary<int, bool> SetFormConditionsForNotificationsDisplay(UserReadContext user)
        {
            var dictFormIdCondition = new Dictionary<int, bool>();
            if (!AppModel.IsActive || user.Stats.IsFirstSignInEver || FormConditionsForLoyaltyNotifications == null)
            {
                return dictFormIdCondition;
            }
            foreach (FormType formType in FormConditionsForLoyaltyNotifications)
            {
                // NewsForm is left out when there are no global messages or when this is the first
                // sign-in today, so it never has to be visited in those cases.
                if (formType == FormType.NewsForm && (user.Messages.GlobalMessages == null || user.Stats.CheckIsFirstSignInToday(user)))
                {
                    continue;
                }
                // Example with the current array, global messages present, and not the first
                // sign-in today: three keys, each the int value of its form type, all set to
                // false.
                dictFormIdCondition.Add((int) formType, false);
            }
            return dictFormIdCondition;
        }

        /// <summary>
        /// Popup counterpart of the form builder above, with the same early-return rules for an
        /// inactive app, the first-ever sign-in, or a null array.
        /// </summary>
        public static Dictionary<int, bool> SetPopupConditionsForNotificationsDisplay(UserReadContext user)
        {
            var dictPopupIdCondition = new Dictionary<int, bool>();
            if (!AppModel.IsActive || user.Stats.IsFirstSignInEver || PopupConditionsForLoyaltyNotifications == null)
            {
                return dictPopupIdCondition;
            }
            foreach (PopupType poppupType in PopupConditionsForLoyaltyNotifications)
            {
                // The VIP level-up popup is only required when the VIP feature is enabled for this
                // user; otherwise it is not added.
                if (poppupType == PopupType.VipLevelUpPopup && !VipWrapper.VipFeatureEnabled(user))
                {
                    continue;
                }
                dictPopupIdCondition.Add((int) poppupType, false);
            }
            return dictPopupIdCondition;
        }

        /// <summary>
        /// Marks a tracked form as seen. It only overwrites an existing key and never adds one, so
        /// untracked forms are ignored. A missing main scene, context or dictionary makes this a
        /// no-op.
        /// </summary>
        public static void SatisfyNotificationCondition(FormType formType)
        {
            if (AppViewModel.MainScene == null || AppViewModel.MainScene.Context == null || AppViewModel.MainScene.Context.FormConditionsForNotifications == null || !AppViewModel.MainScene.Context.FormConditionsForNotifications.ContainsKey((int) formType))
            {
                return;
            }
            AppViewModel.MainScene.Context.FormConditionsForNotifications[(int) formType] = true;
        }

        /// <summary>
        /// Marks a tracked popup as seen, under the same rules as the form overload: existing keys
        /// only, and a no-op when anything along the path is missing.
        /// </summary>
        public static void SatisfyNotificationCondition(PopupType popupType)
        {
            if (AppViewModel.MainScene == null || AppViewModel.MainScene.Context == null || AppViewModel.MainScene.Context.PopupConditionsForNotifications == null || !AppViewModel.MainScene.Context.PopupConditionsForNotifications.ContainsKey((int) popupType))
            {
                return;
            }
            AppViewModel.MainScene.Context.PopupConditionsForNotifications[(int) popupType] = true;
        }

        /// <summary>
        /// Reads the context dictionaries without null checks, so the main scene and its context
        /// must already exist. A null dictionary counts as satisfied; otherwise its filtered
        /// sequence of still-false entries must count zero. Both conditions must hold, and then
        /// CheckOpenedFormAndPopup decides the final result.
        /// </summary>
        public static bool CheckConditionsForNotificationsDisplay()
        {
            var openedForms = AppViewModel.MainScene.Context.FormConditionsForNotifications;
            var openedPopups = AppViewModel.MainScene.Context.PopupConditionsForNotifications;

            var formsSatisfyConditions = openedForms == null || AotFixes.AotCount(openedForms.Where(f => !f.Value)) == 0;
            var popupsSatisfyConditions = openedPopups == null || AotFixes.AotCount(openedPopups.Where(f => !f.Value)) == 0;

            return formsSatisfyConditions && popupsSatisfyConditions && CheckOpenedFormAndPopup();
        }

        /// <summary>
        /// True only when the main scene context exists and neither the open popup nor the current
        /// form is a tracked key. Being satisfied is not enough: while NewsForm is still the
        /// current form, this returns false even after its entry has been set to true. If a popup
        /// is open but the popup dictionary is null, the result is false.
        /// </summary>
        private static bool CheckOpenedFormAndPopup()
        {
            PopupType? openedPopupType = AppViewModel.Popups.OpenedPopupType;
            var currentForm = AppViewModel.Forms.CurrentForm;
            return ((AppViewModel.MainScene != null && AppViewModel.MainScene.Context != null) &&
                    ((openedPopupType == null || (AppViewModel.MainScene.Context.PopupConditionsForNotifications != null && !AppViewModel.MainScene.Context.PopupConditionsForNotifications.ContainsKey((int) openedPopupType)))
                      && (currentForm == null || (AppViewModel.MainScene.Context.FormConditionsForNotifications != null && !AppViewModel.MainScene.Context.FormConditionsForNotifications.ContainsKey((int) currentForm.Type)))));
        }

    }
}
