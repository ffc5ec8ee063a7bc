/*
 * Supports notification buttons. It decides whether a notification type reacts to a click and
 * picks its icon index. It also reads the current user's avatar id from their note. For a unit or
 * message reference, it looks up a report id inside a user read context, then opens the battle
 * result form, or the mail form's military tab when no report is found. For a quest state, it
 * opens the quest info form. Each opener first reads data inside a using block and opens the form
 * only after the context has been disposed.
 */
using System;
using System.Linq;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Messages.Data;
using Assets.Model.Gameplay.Misc;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Units;
using Assets.Model.Gameplay.Users.Notes;
using Assets.ViewModel;
using Assets.ViewModel.Forms;
using Assets.ViewModel.Forms.MailForm;
using Assets.ViewModel.Forms.Questinfo;
using Assets.ViewModel.Popups;

using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.Questinfo;
namespace Assets.Model.Common.Misc
{
    public static class NotificationHelper
    {
        /// <summary>
        /// Membership in this array is the only thing CheckIfIsClickable tests, so adding a type
        /// here is enough to make it clickable.
        /// </summary>
        public static UiNotificationTypeId[] ClickableNotifications = new[]
                                                                   {
                                                                       UiNotificationTypeId.Reinforcement,
                                                                       UiNotificationTypeId.UserAttacked,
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
                                                                       UiNotificationTypeId.LoyalityPrizeObtained,
                                                                   };
            

        /// <summary>
        /// GetDescriptionIconIndex returns the numeric value of each member: 0 for Resources up to
        /// 16 for GlobalMission. Inserting or reordering members shifts every index after that
        /// point.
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
        }

        /// <summary>
        /// Проверят, можно ли при нажатии кнопки о событии выполнять какие-либо действия
        /// </summary>
        /// <param name="notificationTypeId"></param>
        /// <returns></returns>
        public static bool CheckIfIsClickable(UiNotificationTypeId notificationTypeId)
        {
            // Linear scan over the clickable array; it returns true at the first match and false
            // when nothing matches.
            for (int i = 0; i < ClickableNotifications.Length; i++)
            {
                if (ClickableNotifications[i] == notificationTypeId)
                    return true;
            }

            return false;
        }

        // иконка из спрайта с иконками событий
        public static int GetDescriptionIconIndex(UiNotificationTypeId notificationTypeId)
        {
            // Any notification type not listed in the switch keeps this default and gets index 0.
            var res=DescriptionIcon.Resources;

            switch (notificationTypeId)
            {
                case UiNotificationTypeId.TradingUnitArrivedToMe:
                case UiNotificationTypeId.TradingUnitArrived:
                case UiNotificationTypeId.ResourcesSentOnTower:
                    res = DescriptionIcon.Resources;
                    break;

                case UiNotificationTypeId.BattleUnitArrivedToMe:
                case UiNotificationTypeId.BattleUnitArrived:
                    res = DescriptionIcon.BattleArrived;
                    break;

                case UiNotificationTypeId.ReinforcementUnitArrived:
                case UiNotificationTypeId.ReinforcementUnitArrivedToRaidLocation:
                case UiNotificationTypeId.Reinforcement:
                case UiNotificationTypeId.ReinforcementArrivedToMe:
                    res = DescriptionIcon.Reinforcement;
                    break;

                case UiNotificationTypeId.AllianceInviteSent:
                case UiNotificationTypeId.AllianceInvitationAccepted:
                case UiNotificationTypeId.AllianceRequestAccepted:
                    res = DescriptionIcon.Alliance;
                    break;

                case UiNotificationTypeId.UserAttacked:
                case UiNotificationTypeId.PlayerAttacksEmitter:
                    res = DescriptionIcon.Attack;
                    break;

                case UiNotificationTypeId.NickChanged:
                    res = DescriptionIcon.NickChanged;
                    break;

                case UiNotificationTypeId.ItemActivated:
                    res = DescriptionIcon.ItemActivated;
                    break;

                case UiNotificationTypeId.UnitArrivedBack:
                    res = DescriptionIcon.UnitReturnedBack;
                    break;

                case UiNotificationTypeId.UnitInBunker:
                    res = DescriptionIcon.Bunker;
                    break;

                case UiNotificationTypeId.UnitReturnedFromBunker:
                    res = DescriptionIcon.TroopsReturnedFromBunker;
                    break;

                case UiNotificationTypeId.AntigenSent:
                    res = DescriptionIcon.Antigen;
                    break;

                case UiNotificationTypeId.MorganaAttacksEmitter:
                    res = DescriptionIcon.Morgana;
                    break;

                // Loyalty prizes, gold money events and all black market purchases share the
                // GoldMoney icon, index 10.
                case UiNotificationTypeId.LoyalityPrizeObtained:
                case UiNotificationTypeId.GoldMoneySentOnTower:
                case UiNotificationTypeId.GoldMoneyAdded:
                case UiNotificationTypeId.BlackMarketUnitWasBought:
                case UiNotificationTypeId.BlackMarketDrawingWasBought:
                case UiNotificationTypeId.BlackMarketSkinWasBought:
                case UiNotificationTypeId.BlackMarketCaravansBoostWasBought:
                case UiNotificationTypeId.BlackMarketSkillPointWasBought:
                case UiNotificationTypeId.BlackMarketExtraUsersWasBought:
                case UiNotificationTypeId.BlackMarketItemBought:
                    res = DescriptionIcon.GoldMoney;
                    break;

                case UiNotificationTypeId.IntelligenceUnitArrived:
                    res = DescriptionIcon.Intelligence;
                    break;

                case UiNotificationTypeId.TroopsResurrected:
                    res = DescriptionIcon.TroopsResurected;
                    break;

                case UiNotificationTypeId.TroopsMutated:
                    res = DescriptionIcon.TroopsMutatated;
                    break;

                case UiNotificationTypeId.GlobalMissionCompleted:
                    res = DescriptionIcon.GlobalMission;
                    break;
            }

            return (int)res;
        }

        /// <summary>
        /// Returns the current user's photo id. PhotoUrl wins over SectorAvatar, and the result is
        /// 0 when neither is set or the chosen value is not an integer.
        /// </summary>
        public static int GetUserAvatarId()
        {
            UserNote user = AppModel.UserNotes[AppModel.UserId];


            string res = null;
            // SectorAvatar is consulted only when PhotoUrl is null. A non-numeric PhotoUrl such as
            // "abc" therefore yields 0, even if SectorAvatar holds "5".
            if (user.PhotoUrl != null)
            {
                res = user.PhotoUrl;
            }
            else if (user.SectorAvatar != null)
            {
                res = user.SectorAvatar;
            }

            int photoId;
            return res != null && int.TryParse(res, out photoId)
                       ? photoId
                       : 0;
        }


        /// <summary>
        /// Does nothing for a null unit reference or for a unit whose troops are under the bunker
        /// order. Otherwise it finds the unit's report, or none, and lets OpenReport choose which
        /// form to show.
        /// </summary>
        public static void OpenUnitReport(UserRef<Unit> unitRef, AdviserTypeId adviserTypeId)
        {
            if (unitRef.IsNull)
                return;

            long? messageId = null;

            // Only the message id leaves the using block, so OpenReport runs after the read
            // context is disposed.
            using (var user = AppModel.ReadUser())
            {
                var unit = unitRef.Get(user);
                if (unit.TroopsPayload != null && unit.TroopsPayload.Order == Gameplay.Troops.TroopsOrderId.Bunker)
                    return;

                // Military picks a battle report; every other adviser type, not just Trade, goes
                // to the trading report lookup.
                var message = adviserTypeId == AdviserTypeId.Military ? GetBattleReport(user, unit) : GetTradingReport(user, unit);
                if (message != null)
                    messageId = message.Header.Id;
            }

            OpenReport(messageId);
        }

        /// <summary>
        /// Among military reports that have a battle result, matches those where the unit's owner
        /// was attacker or defender, or where the sector owner is the unit's target. Returns the
        /// one with the latest battle time, or null when none match.
        /// </summary>
        private static Message GetBattleReport(UserReadContext user, Unit unit)
        {
            return user.Messages.GetAdviserReports(AdviserTypeId.Military)
                        .Where(m => m.Body.BattleResult != null
                                    && (m.Body.BattleResult.AttackerUserId == unit.OwnerUserId
                                        || m.Body.BattleResult.DefenderUserId == unit.OwnerUserId
                                        || m.Body.BattleResult.SectorUserId == unit.TargetUserId))
                        .OrderByDescending(m => m.Body.BattleResult.Time)
                        .FirstOrDefault();
        }

        /// <summary>
        /// Returns the first trade report carrying resources whose recipient is the unit's target,
        /// in the order GetAdviserReports yields them rather than by time; null when none match.
        /// </summary>
        private static Message GetTradingReport(UserReadContext user, Unit unit)
        {
            return user.Messages.GetAdviserReports(AdviserTypeId.Trade)
                        .Where(m => m.Body.Resources != null)
                        .FirstOrDefault(r => r.Body.UserIdTo == unit.TargetUserId);
        }

        /// <summary>
        /// Opens the referenced message itself; a null reference does nothing, and a message that
        /// cannot be resolved leads to the mail form.
        /// </summary>
        public static void OpenUnitReport(UserRef<Message> reportRef, AdviserTypeId adviserTypeId)
        {
            if (reportRef.IsNull)
                return;

            long? messageId = null;

            using (var user = AppModel.ReadUser())
            {
                var message = reportRef.Get(user);
                if (message != null)
                    messageId = message.Header.Id;
            }

            OpenReport(messageId);
        }

        /// <summary>
        /// Opens the battle result form for a report id, or the military tab of the mail form when
        /// the id is null, unless that same report is already on screen.
        /// </summary>
        private static void OpenReport(long? reportId)
        {
            var formState = AppViewModel.Forms.CurrentForm;
            if (formState != null && formState.Type == FormType.BattleResultForm)
            {
                var context = formState.GetRootContextState() as BattleResultContext.State;
                // The reportId != null check keeps a null id from matching a form whose MessageId
                // is 0, which GetValueOrDefault alone would produce.
                if (context != null && context.MessageId == reportId.GetValueOrDefault() && reportId != null)
                    return;
            }

            // A null id means no report was found, so the user lands on the military reports list
            // instead.
            if (reportId != null)
                AppViewModel.Forms.Open(FormType.BattleResultForm, new BattleResultContext.State
                                                                      {
                                                                          MessageId = reportId.Value,
                                                                      });
            else
                AppViewModel.Forms.Open(FormType.MailForm, new MailContext.State
                                                             {
                                                                 Tab = MailContext.Tabs.MilitaryReports
                                                             });
        }

        /// <summary>
        /// Null references do nothing. Otherwise the quest definition is looked up by the state's
        /// QuestId inside a read context, and both the reference and the quest are passed to the
        /// quest info form.
        /// </summary>
        public static void OpenQuestInfo(UserRef<QuestState> questStateRef)
        {
            if (questStateRef.IsNull)
                return;

            Quest quest;

            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                QuestState questState = questStateRef.Get(user);
                quest = user.Quests[questState.QuestId];
            }

            AppViewModel.Forms.Open(FormType.QuestInfoForm, new QuestInfoContext.State(questStateRef, quest));
        }
    }
}
