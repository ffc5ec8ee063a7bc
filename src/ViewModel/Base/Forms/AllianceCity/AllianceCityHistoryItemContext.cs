/*
 * Item context for one entry of an alliance city's resource history. Set turns a history item and
 * the viewed resource type into a source category, title, related user, technology id, icon name,
 * signed amount and local time. The source comes from the first non-null sub-record in a fixed
 * order. The amount is either the cash or the tech points of the item's resources. A null state or
 * item is logged and resets the properties apart from IsIncome to empty or zero values.
 */
using Assets.Dependencies.Logging;
using System;
using System.Reflection;
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.Model.Base.Gameplay.Alliances.Cities.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Base.Common;
using Assets.ViewModel.Common;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Controls;
using UnityEngine;

using JetBrains.Annotations;
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.Model.Common.Logging;
using Assets.Model.Common.Misc;

namespace Assets.ViewModel.Base.Forms.AllianceCity
{
    public class AllianceCityHistoryItemContext : SimpleContext, ISettableContext<AllianceCityHistoryItemContext.State>
    {
        /// <summary>
        /// These values are stored in SourceType as ints, so reordering members changes the stored
        /// numbers. None stays 0, which is also what the error path sets.
        /// </summary>
        public enum HistorySourceType
        {
            None,
            UserPurchasing,
            Tournament,
            DowngradeReturn,
            CanceledUpgrade,
            AllianceMission,
            TechUpgrade,
            CityUpgrade
        }

        public class State
        {
            /// <summary>
            /// ResourceType selects which amount in the item's resources is shown and which
            /// purchase title is used.
            /// </summary>
            public AllianceResourcesHistory.Item HistoryItem;
            public AllianceResourceType ResourceType;
        }

        public readonly UserNoteContext User = new UserNoteContext();

        public readonly StringProperty ResourceCount = new StringProperty();

        public readonly BoolProperty IsIncome = new BoolProperty();

        public readonly IntProperty SourceType = new IntProperty();

        public readonly StringProperty Title = new StringProperty();

        public readonly StringProperty TransactionDateTime = new StringProperty();

        public readonly IntProperty TechTypeId = new IntProperty();

        public readonly StringProperty IconUrl = new StringProperty();

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public void Set(AllianceCityHistoryItemContext.State state)
        {
            if(state == null || state.HistoryItem == null)
            {
                Log.Error("Wrong state");
                Title.Set(string.Empty);
                TransactionDateTime.Set(string.Empty);
                TechTypeId.Set(0);
                // -1 is the user id Set uses for any entry without an associated user.
                User.Set(-1);
                ResourceCount.Set(0);
                SourceType.Set(0);
                IconUrl.Set(string.Empty);
                return;
            }

            ILocalizator localizer = Localizer.Instance;
            HistorySourceType sourceType = HistorySourceType.None;

            // Defaults for sources that don't set a value: empty title, tech id 0, user -1 and no
            // icon. Only city upgrades and resource purchases supply a user.
            var itemTitle = string.Empty;
            var techTypeId = 0;
            var userId = -1L;
            var iconUrl = string.Empty;

            // The first non-null sub-record in this order wins. An item with none of them keeps
            // HistorySourceType.None and an empty title, but still shows its amount and time.
            if(state.HistoryItem.CityUpgrade != null)
            {
                sourceType = HistorySourceType.CityUpgrade;
                userId = state.HistoryItem.CityUpgrade.UserId;
                itemTitle = localizer.Localize("forms-allianceCityInfo-history-cityUpgrade");
            }
            else if(state.HistoryItem.CityTechnologyUpgrade != null)
            {
                sourceType = HistorySourceType.TechUpgrade;
                var techType = StaticData.Current.AllianceCityData.GetTechnologyType(state.HistoryItem.CityTechnologyUpgrade.TechnologyTypeId);
                // An unknown technology id is logged and leaves the title empty, but the raw id is
                // still stored in TechTypeId.
                if(techType == null)
                {
                    Log.Error("SceneObjectType isn't found for technology id");
                }
                else
                {
                    itemTitle = localizer.Localize("forms-allianceCityInfo-history-researchedTechnology", techType.Name, state.HistoryItem.CityTechnologyUpgrade.ToLevel);
                }

                techTypeId = state.HistoryItem.CityTechnologyUpgrade.TechnologyTypeId;
            }
            else if(state.HistoryItem.CityDowngrade != null)
            {
                sourceType = HistorySourceType.DowngradeReturn;
                itemTitle = localizer.Localize("forms-allianceCityInfo-history-cityDowngrade");
            }
            else if(state.HistoryItem.MissionBonusObtain != null)
            {
                sourceType = HistorySourceType.AllianceMission;
                itemTitle = localizer.Localize(GetAllianceMissionLocalizationKey(state.HistoryItem));
                // IconUrl receives the banner preview name for the mission stats type.
                iconUrl = AllianceMissionsHelper.GetBannerPreviewName(state.HistoryItem.MissionBonusObtain.MissionStatsType);
            }
            else if(state.HistoryItem.QuestBonusObtain != null)
            {
                sourceType = HistorySourceType.Tournament;
                // Tournament entries show the stored tournament name without localization.
                itemTitle = state.HistoryItem.QuestBonusObtain.TournamentName;
            }
            else if(state.HistoryItem.ResourcesBuy != null)
            {
                sourceType = HistorySourceType.UserPurchasing;
                itemTitle = localizer.Localize(state.ResourceType == AllianceResourceType.Cash
                                               ? "forms-allianceCityInfo-history-cashPurchasing"
                                               : "forms-allianceCityInfo-history-pointsPurchasing");
                userId = state.HistoryItem.ResourcesBuy.UserId;
            }
            else if(state.HistoryItem.CityCancelUpgrade != null)
            {
                sourceType = HistorySourceType.CanceledUpgrade;
                itemTitle = localizer.Localize("forms-allianceCityInfo-history-upgradeCanceling");
            }

            SourceType.Set((int)sourceType);
            Title.Set(itemTitle);
            TechTypeId.Set(techTypeId);
            User.Set(userId);
            IconUrl.Set(iconUrl);

            // The amount is cast to int before the sign test, and zero counts as income. For
            // example, -250 cash gives IsIncome false and "-" followed by the formatted 250.
            var scalarResources = (int)(state.ResourceType == AllianceResourceType.Cash ?
                                        state.HistoryItem.Resources.Cash
                                        : state.HistoryItem.Resources.TechPoints);

            var isIncome = scalarResources >= 0;
            IsIncome.Set(isIncome);

            ResourceCount.Set((isIncome ? "+" : "-") + NumbersFormatHelper.FormatNumber(Mathf.Abs(scalarResources)));
            TransactionDateTime.Set(Localizer.GetLocalDateTimeString(state.HistoryItem.Time));
        }

        /// <summary>
        /// Maps each known mission stats type to its title key. Any other value throws
        /// ArgumentOutOfRangeException, which propagates out of Set.
        /// </summary>
        private string GetAllianceMissionLocalizationKey(AllianceResourcesHistory.Item historyItem)
        {
            switch(historyItem.MissionBonusObtain.MissionStatsType)
            {
                case AllianceMissionStatsType.TroopsTrained:
                    return "forms-allianceCityInfo-history-allianceMission-troopsTrained";
                case AllianceMissionStatsType.RaidLocationsCompleted:
                    return "forms-allianceCityInfo-history-allianceMission-raidLocationsCompleted";
                case AllianceMissionStatsType.ResourcesRobbed:
                    return "forms-allianceCityInfo-history-allianceMission-resourcesRobbed";
                case AllianceMissionStatsType.DailyQuestsCompleted:
                    return "forms-allianceCityInfo-history-allianceMission-dailyQuestsCompleted";
                case AllianceMissionStatsType.TroopsKilled:
                    return "forms-allianceCityInfo-history-allianceMission-troopsKilled";
                case AllianceMissionStatsType.EmittersCaptured:
                    return "forms-allianceCityInfo-history-allianceMission-emittersCaptured";
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
