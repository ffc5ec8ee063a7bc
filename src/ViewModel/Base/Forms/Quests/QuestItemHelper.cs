/*
 * Maps quest data and quest state to display choices for the quests form: the section a quest is
 * listed under, that section's localized title, the category icon and general icon it shows, and
 * the text of its claim button. All members are static and keep no state. Each call works only
 * from its arguments, and two members also read the user's quest context. The group and icon
 * choices are ordered checks where the first match wins, so moving a check changes the result for
 * quests that match more than one. GetQuestGroup falls back to a switch on category, and
 * GetQuestCategoryIconType falls back to the quest's achievement stats type.
 */
using System.Collections.Generic;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Gameplay.Quests;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.Model.Gameplay.Quests.Completions;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;

namespace Assets.ViewModel.Base.Forms.Quests
{
    public static class QuestItemHelper
    {
        /// <summary>
        /// Category icons returned by GetQuestCategoryIconType. Varia is its fallback both for
        /// missing input and for quests that match no check.
        /// </summary>
        public enum QuestCategoryIconType
        {
            Tutorial,
            TimeSensative,
            RaidStory,
            Locations,
            Units,
            War,
            Construction,
            Scientific,
            GlobalEventRobbery,
            GlobalEventMines,
            GlobalEventRaidLocations,
            Varia,
            Ability,
            DynamicMineCapture,
            DynamicMineFightOff
        }

        /// <summary>
        /// General icon kinds. GetGeneralTypeId in this class returns only Building, Technology or
        /// Troops; the other members are not produced here.
        /// </summary>
        public enum QuestGeneralIconTypes
        {
            Building,
            Technology,
            Troops,
            Achievement,
            DragonAbility,
            DynamicMine
        }

        /// <summary>
        /// Section a quest is listed under. GetQuestGroup never returns Recommended, although
        /// GetQuestGroupTitle still has a title for it.
        /// </summary>
        public enum QuestGroup
        {
            Completed,
            Recommended,
            TimeDeadline,
            Construction,
            Research,
            Military,
            Achievement,
            Tutorial,
            Varia,
            Ability,
        }

        /// <summary>
        /// A null type and any type that is neither technology nor troop both give Building.
        /// Technology is tested first, so a type flagged as both counts as Technology.
        /// </summary>
        public static QuestGeneralIconTypes GetGeneralTypeId(SceneObjectType sot)
        {
            if (sot == null)
                return QuestGeneralIconTypes.Building;

            if (sot.IsTechnology)
                return QuestGeneralIconTypes.Technology;
            if (sot.IsTroop)
                return QuestGeneralIconTypes.Troops;

            return QuestGeneralIconTypes.Building;
        }

        /// <summary>
        /// The order of checks matters: a completed state wins over a deadline, and a deadline wins
        /// over the Varia check. Only then is the quest's category consulted, so a completed quest
        /// with a deadline lands in Completed. The state is always read, but the quest is read only
        /// when the first three checks fail.
        /// </summary>
        public static QuestGroup GetQuestGroup(QuestState state, Quest quest)
        {
            if (state.StateId == QuestStateId.Completed) return QuestGroup.Completed;
            if (state.TimeDeadline != null) return QuestGroup.TimeDeadline;
            if (QuestWrapperReadOnly.IsVariaCategory(state)) return QuestGroup.Varia;

            return GetQuestGroupByCategory(quest.CategoryId);
        }

        /// <summary>
        /// Raid, RaidStory and Military share the Military group. Any category without a case, such
        /// as DynamicMine, falls to Completed.
        /// </summary>
        private static QuestGroup GetQuestGroupByCategory(QuestCategoryId questCategory)
        {
            switch (questCategory)
            {
                case QuestCategoryId.Construction:
                    return QuestGroup.Construction;
                case QuestCategoryId.Research:
                    return QuestGroup.Research;
                case QuestCategoryId.Raid:
                case QuestCategoryId.RaidStory:
                case QuestCategoryId.Military:
                    return QuestGroup.Military;
                case QuestCategoryId.Achievement:
                    return QuestGroup.Achievement;
                case QuestCategoryId.Tutorial:
                    return QuestGroup.Tutorial;
                case QuestCategoryId.DragonAbilityResearch:
                    return QuestGroup.Ability;
                default:
                    return QuestGroup.Completed;
            }
        }

        /// <summary>
        /// Every enum member has its own localization key, so the empty string comes back only for
        /// values outside the enum. Research uses the scientific key, TimeDeadline the temporary
        /// key and Tutorial the wizard key.
        /// </summary>
        public static string GetQuestGroupTitle(QuestGroup group)
        {
            switch (group)
            {
                case QuestGroup.Recommended:
                    return Localizer.Instance.Localize("forms-questsForm-questGroup-recommended");
                case QuestGroup.Completed:
                    return Localizer.Instance.Localize("forms-questsForm-questGroup-completed");
                case QuestGroup.TimeDeadline:
                    return Localizer.Instance.Localize("forms-questsForm-questGroup-temporary");
                case QuestGroup.Varia:
                    return Localizer.Instance.Localize("forms-questsForm-questGroup-varia");
                case QuestGroup.Construction:
                    return Localizer.Instance.Localize("forms-questsForm-questGroup-construction");
                case QuestGroup.Research:
                    return Localizer.Instance.Localize("forms-questsForm-questGroup-scientific");
                case QuestGroup.Military:
                    return Localizer.Instance.Localize("forms-questsForm-questGroup-military");
                case QuestGroup.Achievement:
                    return Localizer.Instance.Localize("forms-questsForm-questGroup-achievement");
                case QuestGroup.Tutorial:
                    return Localizer.Instance.Localize("forms-questsForm-questGroup-wizard");
                case QuestGroup.Ability:
                    return Localizer.Instance.Localize("forms-questsForm-questGroup-ability");
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// The same button shows failure text when the user's quest context reports this state as
        /// failed, and the claim-reward text otherwise.
        /// </summary>
        public static string GetClaimRewardButtonText(UserReadContext user, QuestState questState)
        {
            return Localizer.Instance.Localize(user.Quests.IsFailed(questState) ?
                                               "forms-questsForm-questItem-failedQuest-buttonText" :
                                               "forms-questsForm-questItem-claimReward");
        }

        /// <summary>
        /// Counts the quest as an achievement when the list is null, or when its first completion
        /// has no building, troops, technology, ability or dynamic-mine part. Only element 0 is
        /// inspected, so later completions do not change the result. The || short-circuits, so a
        /// null list is never indexed.
        /// </summary>
        public static bool CheckIfIsAchievement(List<QuestCompletion> questCompletions)
        {
            return questCompletions == null || questCompletions[0].ByBuilding == null && questCompletions[0].ByTroops == null
                   && questCompletions[0].ByTechnology == null && questCompletions[0].ByAbility == null && questCompletions[0].DynamicMine == null;
        }

        public static QuestCategoryIconType GetQuestCategoryIconType(UserReadContext user, Quest quest,
                                                                     QuestState state)
        {
            // A missing quest or state gives Varia before any of their fields are read.
            if (quest == null || state == null)
                return QuestCategoryIconType.Varia;
            // Prototype ids in these fixed ranges get a global-event icon before the deadline and
            // completion checks run, so such quests keep that icon even when they are timed.
            if (quest.PrototypeId >= 70001 && quest.PrototypeId <= 70010)
                return QuestCategoryIconType.GlobalEventMines;
            
            if (quest.PrototypeId == 160005 || quest.PrototypeId == 160008)
                return QuestCategoryIconType.GlobalEventRaidLocations;
            
            // && binds tighter than ||, so this reads as the range 160000 to 160003 or the single
            // id 160007.
            if (quest.PrototypeId >= 160000 && quest.PrototypeId <= 160003 || quest.PrototypeId == 160007)
                return QuestCategoryIconType.GlobalEventRobbery;

            // Any other quest with a deadline shows the time icon, whatever its completions or
            // category.
            if (state.TimeDeadline != null) return QuestCategoryIconType.TimeSensative;

            // Only the first completion is inspected, and the tests mix completion parts with the
            // quest category. For example, a Construction-category quest whose first completion
            // has a technology part shows Scientific, because that test comes first.
            if (state.Completions != null)
            {
                var qc = state.Completions[0];
                if (qc.ByDrawingOrTechnology != null || qc.ByTechnology != null ||
                    quest.CategoryId == QuestCategoryId.Research)
                    return QuestCategoryIconType.Scientific;

                if (qc.ByBuilding != null || quest.CategoryId == QuestCategoryId.Construction)
                    return QuestCategoryIconType.Construction;

                if (qc.ByAbility != null || quest.CategoryId == QuestCategoryId.DragonAbilityResearch)
                    return QuestCategoryIconType.Ability;

                // The battle test runs before the raid-location test, so a completion with both
                // parts shows War.
                if (qc.ByBattle != null) return QuestCategoryIconType.War;

                if (quest.CategoryId == QuestCategoryId.Raid || qc.RaidLocation != null)
                    return QuestCategoryIconType.Locations;

                // Units also covers client completions whose code is OpenBattleReport.
                if (qc.ByTroops != null || (qc.ByClient != null && qc.ByClient.Code == QuestCompletionByClientCode.OpenBattleReport))
                    return QuestCategoryIconType.Units;

                // The DynamicMine category alone is enough to enter this branch; without a
                // dynamic-mine part the capture icon is shown.
                if (quest.CategoryId == QuestCategoryId.DynamicMine || qc.DynamicMine != null)
                    return qc.DynamicMine == null || qc.DynamicMine.ActionType != DynamicMineQuestActionType.FightOff ? QuestCategoryIconType.DynamicMineCapture : QuestCategoryIconType.DynamicMineFightOff;
            }

            // Reached when the completions are null or when no completion test matched.
            if (quest.CategoryId == QuestCategoryId.RaidStory)
                return QuestCategoryIconType.RaidStory;

            // A null achievement type gives Tutorial for tutorial-category quests and Varia for
            // all others.
            var achiveType = user.Quests.GetAchievementType(state);
            if (achiveType == null) return quest.CategoryId == QuestCategoryId.Tutorial
                                               ? QuestCategoryIconType.Tutorial
                                               : QuestCategoryIconType.Varia;
            // Troop-training stats give Units. Defensive buildings, successful intelligence and
            // successful attack give War. Any other stat falls back the same way as the null case.
            switch (achiveType.Value)
            {
                case StatsTypeId.InfantryTroopsTraining:
                case StatsTypeId.ArmouredTroopsTraining:
                case StatsTypeId.ArtilleryTroopsTraining:
                case StatsTypeId.AerospaceTroopsTraining:
                case StatsTypeId.AttackingTroopsTraining:
                case StatsTypeId.DefensiveTroopsTraining:
                    return QuestCategoryIconType.Units;

                case StatsTypeId.DefensiveBuildings:
                case StatsTypeId.SuccessfulIntelligence:
                case StatsTypeId.SuccessfulAttack:
                    return QuestCategoryIconType.War;

                default:
                    return (quest.CategoryId == QuestCategoryId.Tutorial)
                               ? QuestCategoryIconType.Tutorial
                               : QuestCategoryIconType.Varia;
            }
        }

    }
}
