/*
 * Builds display values for quest forms from the user's quest states and static game data: titles,
 * step text, counters, icon and texture ids, required scene-object types, dynamic-mine bonuses and
 * daily quest limits. Titles are built by GetQuestTitle, which asks GetQuestTitleParameters for up
 * to three format arguments taken from the first completion of the quest state and then fills them
 * into the quest's localized name or text with string.Format. Most methods read only the first
 * completion and let the first matching kind decide the result. The class also holds one piece of
 * shared mutable state: a static lock on a daily quest kind, set by LockDailyUpdating, cleared by
 * UnlockDailyUpdating and read by CheckDailyQuestsUpdatingLock.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Dragon.Data;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.Model.Gameplay.Quests.Completions;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.Model.Common.Misc;
using DateFormatModes = Assets.ViewModel.Base.Common.Misc.DateFormatModes;
using static Assets.Model.AppModel;

namespace Assets.ViewModel.Base.Forms.Questinfo
{
    public static class QuestsHelper
    {
        /// <summary>
        /// Checks opened states against two fixed prototype ids. An empty OpenedStates gives false.
        /// </summary>
        public static bool CheckOpenedIntroQuests(UserReadContext user)
        {
            return user.Quests.OpenedStates.Any(q => q.PrototypeId == 200101 || q.PrototypeId == 200102);
        }

        /// <summary>
        /// Readonly fixes only the reference, so any caller can still add or remove entries, and
        /// the change is seen everywhere.
        /// </summary>
        public static readonly List<int> NewWizardPrototypeIds = new List<int>
        {
            200101, 200102, 200103, 200105, 200106, 200112,
            200123, 200107, 200108, 200109, 200113, 200114,
            200124, 200121
        };

        /// <summary>
        /// True when at least one completed fluent quest id is none of the three excluded ids. An
        /// empty list, or one holding only excluded ids, gives false.
        /// </summary>
        public static bool CheckOpenedFluentQuestQuests(UserReadContext user)
        {
            return user.Quests.CompletedFluentQuests.Any(q => q != 101 && q!= 102 && q != 309);
        }

        /// <summary>
        /// A finished quest gets the timed-out label and an unfinished one the time-left label.
        /// Both strings are localized again on each call.
        /// </summary>
        public static string GetQuestDeadlineTitle(bool isFinished)
        {
            return isFinished
                       ? Localizer.Instance.Localize("forms-questsForm-questItem-failedTemporaryQuest-buttonText-deadLineTimeOut")
                       : Localizer.Instance.Localize("forms-questsForm-questGroup-tempQuest-leftTimeToDeadline");
        }

        /// <summary>
        /// Concatenates the non-empty steps in array order and skips null or empty entries. The
        /// addNewLine choice is made per step by index.
        /// </summary>
        public static string GetQuestSteps(Quest quest, bool addNewLine)
        {
            var res = string.Empty;
            if (quest.TextSteps == null || quest.TextSteps.Length == 0)
            {
                return res;
            }

            var length = quest.TextSteps.Length;

            for (var i = 0; i < length; i++)
            {
                var step = quest.TextSteps[i];
                if (string.IsNullOrEmpty(step))
                {
                    continue;
                }
                
                // Example: steps ["a", "b", "c"] with addNewLine give "a", newline, "b", newline,
                // "c". Without addNewLine they give "abc".
                res += addNewLine && i < length - 1 ? step + Environment.NewLine : step;
            }

            return res;
        }

        /// <summary>
        /// Returns null when the quest has no dynamic-mine completion or no bonus table exists.
        /// </summary>
        public static UserPrize GetDynamicMineQuestBonuses(UserReadContext user, QuestState questState)
        {
            var dynamicMineCompletion = user.Quests.GetCompletionByDynamicMine(questState);
            if (dynamicMineCompletion == null || StaticData.Current.QuestData.DynamicMinesQuestBonus == null)
            {
                return null;
            }

            var bonusDictionary = StaticData.Current.QuestData.DynamicMinesQuestBonus[questState.PrototypeId];
            // Last with a predicate takes the last matching entry in enumeration order, so with
            // ascending keys it picks the highest threshold not above the completion level.
            // Example: keys 1, 5 and 10 with level 7 give the prize stored under 5. A level below
            // every key makes Last throw InvalidOperationException.
            return bonusDictionary != null ? bonusDictionary.Last(kvp => dynamicMineCompletion.Level >= kvp.Key).Value : null;
        }

        /// <summary>
        /// All three lookups run first. Building wins over technology, and technology wins over
        /// troops. Null means the quest needs no specific scene-object type.
        /// </summary>
        public static SceneObjectType GetRequiredSot(UserReadContext user, QuestState questState)
        {
            var buildingCompletion = user.Quests.GetCompletionByBuilding(questState);
            var technologyCompletion = user.Quests.GetCompletionByTechnology(questState);
            var troopsCompletion = user.Quests.GetCompletionByTroops(questState);
            if (buildingCompletion != null)
            {
                return StaticData.GetObjectType(buildingCompletion.SotId);
            }
            if (technologyCompletion != null)
            {
                return StaticData.GetObjectType(technologyCompletion.SotId);
            }
            if (troopsCompletion != null)
            {
                // The troops type id is cast to int and looked up as a scene-object type id.
                return StaticData.GetObjectType((int)troopsCompletion.TroopsTypeId);
            }

            return null;
        }

        public static QuestsCounterType GetQuestCounterType(int completedAmount)
        {
            // Only zero maps to NoCompleted. Any other value, negative ones included, maps to
            // Completed.
            return completedAmount == 0 ? QuestsCounterType.NoCompleted : QuestsCounterType.Completed;
        }

        public static QuestsCounterType GetQuestCounterType(UserReadContext user, int completedAmount)
        {
            return GetQuestCounterType(completedAmount);
        }

        public static string GetQuestCounterText(int completedAmount)
        {
            // Positive counts are printed with invariant culture. Zero or negative counts show "!"
            // instead.
            return completedAmount > 0 ? completedAmount.ToString(CultureInfo.InvariantCulture) : "!";
        }

        /// <summary>
        /// Guards against a null quest, then joins the steps with newlines.
        /// </summary>
        public static string GetQuestSteps(Quest quest)
        {
            if (quest == null)
            {
                return string.Empty;
            }

            var res = GetQuestSteps(quest, true);
            return res;
        }

        public static int GetAchievementQuestTexture(QuestState questState)
        {
            // Only the first completion is checked. A non-null but empty Completions list falls
            // back to the prototype id.
            return questState.Completions == null || questState.Completions.Count == 0 || questState.Completions[0].ByStats == null
                       ? questState.PrototypeId
                       : (int)questState.Completions[0].ByStats.StatsTypeId;
        }

        /// <summary>
        /// Holds the format string and its arguments {0} to {2}. Arguments left unset stay null,
        /// and string.Format renders a null argument as empty text.
        /// </summary>
        private struct QuestNameParameters
        {
            public string BaseNameString;
            public string FirstParameter;
            public string SecondParameter;
            public string ThirdParameter;
        }

        /// <summary>
        /// Checks kinds in this order: building, technology, troops, stats, ability, dynamic mine,
        /// then robbery battle or raid location. A branch that returns ends the search. The ability
        /// and dynamic-mine branches do not return, so later branches can overwrite what they set.
        /// useText picks the quest's Text over its Name as the format string.
        /// </summary>
        private static QuestNameParameters GetQuestTitleParameters(Quest quest, QuestState questState, SceneObjectType requiredType, bool useText = false)
        {
            LocalizedText questName = useText ? quest.Text : quest.Name;
            var res = new QuestNameParameters { BaseNameString = questName };

            // With no completions the title is the bare name, and any placeholders in it get null
            // arguments.
            if (questState.Completions == null || questState.Completions.Count == 0)
            {
                return res;
            }

            // Only the first completion is read, and any further completions are ignored.
            var questCompletion = questState.Completions[0];
            if (questCompletion.ByBuilding != null && requiredType != null)
            {
                var questLevel = questCompletion.ByBuilding.Level;
                var questCount = questCompletion.ByBuilding.CountRequired;
                // The four building branches place the name, count and level differently. For
                // example, count 3 at level 2 gives {0}=3, {1}=name and {2}=2. A count or level
                // below 1 matches none of them and falls through to the later checks. A null
                // requiredType skips these branches, like the technology and troops
                // branches.
                if (questCount > 1 && questLevel == 1)
                {
                    res.FirstParameter = requiredType.Name;
                    res.SecondParameter = questCount.ToString(CultureInfo.InvariantCulture);
                    return res;
                }
                else if (questCount == 1 && questLevel == 1)
                {
                    res.FirstParameter = requiredType.Name;
                    return res;
                }
                else if (questCount == 1 && questLevel > 1)
                {
                    res.FirstParameter = requiredType.Name;
                    res.SecondParameter = questLevel.ToString(CultureInfo.InvariantCulture);
                    return res;
                }
                else if (questCount > 1 && questLevel > 1)
                {
                    res.FirstParameter = questCount.ToString(CultureInfo.InvariantCulture);
                    res.SecondParameter = requiredType.Name;
                    res.ThirdParameter = questLevel.ToString(CultureInfo.InvariantCulture);
                    return res;
                }
            }

            // A technology fills the type name as {0} and the required level as {1}.
            if (questCompletion.ByTechnology != null && requiredType != null)
            {
                res.FirstParameter = requiredType.Name;
                res.SecondParameter = questCompletion.ByTechnology.Level.ToString(CultureInfo.InvariantCulture);
                return res;
            }

            // Troops are used only when more than one is required. A count of 1 or less falls
            // through to the stats and later checks.
            if (questCompletion.ByTroops != null && questCompletion.ByTroops.CountRequired > 1 && requiredType != null)
            {
                res.FirstParameter = requiredType.Name;
                res.SecondParameter = questCompletion.ByTroops.CountRequired.ToString(CultureInfo.InvariantCulture);
                return res;
            }

            // Stats give only the required value, as {0}.
            if (questCompletion.ByStats != null)
            {
                res.FirstParameter = questCompletion.ByStats.ValueRequired.ToString(CultureInfo.InvariantCulture);
                return res;
            }

            // If the ability lookup fails, {0} stays null but the level is still set as {1}. With
            // no return here, the dynamic-mine or robbery branches below can overwrite both.
            if (questCompletion.ByAbility != null)
            {
                var ability = StaticData.Current.DragonAbilitiesData.GetAbilityType(questCompletion.ByAbility.AbilityId);
                if (ability != null)
                {
                    res.FirstParameter = ability.Name;
                }

                res.SecondParameter = questCompletion.ByAbility.Level.ToString(CultureInfo.InvariantCulture);
            }

            if (questCompletion.DynamicMine != null)
            {
                var dynamicMine = questCompletion.DynamicMine;
                var dynamicMineName = GetDynamicMineNameByType(dynamicMine.ResourceTypeId);
                // The argument order depends on the action. CaptureAndCollect puts the resource
                // amount in {0} and the mine name in {1}; for example, 500 to collect gives
                // {0}="500". The other two actions put the name in {0}. Any other action type
                // leaves the arguments unchanged.
                switch (dynamicMine.ActionType)
                {
                    case DynamicMineQuestActionType.CaptureAndDefend:
                        {
                            res.FirstParameter = dynamicMineName;
                            if (dynamicMine.MinutesToDefend.HasValue)
                            {
                                // The defend time is turned from minutes into a TimeSpan and
                                // formatted in Full mode. With no value, {1} stays null.
                                res.SecondParameter = FormatHelper.GetDateTimeString(TimeSpan.FromMinutes(dynamicMine.MinutesToDefend.Value), DateFormatModes.Full, false);
                            }

                            break;
                        }
                    case DynamicMineQuestActionType.CaptureAndCollect:
                        {
                            res.SecondParameter = dynamicMineName;
                            if (dynamicMine.ResourcesToCollect.HasValue)
                            {
                                var resources = dynamicMine.ResourcesToCollect.Value;
                                res.FirstParameter = resources.ToString(CultureInfo.InvariantCulture);
                            }

                            break;
                        }
                    case DynamicMineQuestActionType.FightOff:
                        {
                            res.FirstParameter = dynamicMineName;
                            break;
                        }
                }
            }

            // Robbery quests read the same first completion. The battle combinations are checked
            // in a fixed order, and the first one that matches returns.
            if (quest.CategoryId == QuestCategoryId.Robbery)
            {
                var battle = questCompletion.ByBattle;
                var raidLocation = questCompletion.RaidLocation;
                if (battle != null)
                {
                    // The level alone is used when no robbery count is set, whatever the target
                    // resources are.
                    if (battle.MinDemandedUserLevel != null && battle.InitialRobberyCount == null)
                    {
                        res.FirstParameter = battle.MinDemandedUserLevel.Value.ToString(CultureInfo.InvariantCulture);

                        return res;
                    }

                    if (battle.MinDemandedUserLevel == null && battle.InitialRobberyCount != null && battle.TargetResources == null)
                    {
                        res.FirstParameter = battle.InitialRobberyCount.Value.ToString(CultureInfo.InvariantCulture);

                        return res;
                    }

                    if (battle.MinDemandedUserLevel != null && battle.InitialRobberyCount != null && battle.TargetResources == null)
                    {
                        res.FirstParameter = battle.MinDemandedUserLevel.Value.ToString(CultureInfo.InvariantCulture);
                        res.SecondParameter = battle.InitialRobberyCount.Value.ToString(CultureInfo.InvariantCulture);

                        return res;
                    }

                    // A count with target resources puts the resources in {0} and the count in
                    // {1}. This also covers the case where a minimum level is set, and then the
                    // level is not shown.
                    if (battle.InitialRobberyCount != null && battle.TargetResources != null)
                    {
                        var resource = battle.TargetResources.Value;
                        res.FirstParameter = resource.ToString(CultureInfo.InvariantCulture);
                        res.SecondParameter = battle.InitialRobberyCount.Value.ToString(CultureInfo.InvariantCulture);

                        return res;
                    }

                    if (battle.InitialRobberyCount == null && battle.TargetResources != null)
                    {
                        res.FirstParameter = battle.TargetResources.Value.ToString(CultureInfo.InvariantCulture);

                        return res;
                    }

                    // This is reached only when level, count and target resources are all null.
                    // Power points then become {0}.
                    if (battle.TargetPowerPoints != null)
                    {
                        res.FirstParameter = battle.TargetPowerPoints.Value.ToString(CultureInfo.InvariantCulture);

                        return res;
                    }
                }

                // Used when there is no battle or no battle combination matched. The initial
                // locations count is preferred, and the location level is the fallback.
                if (raidLocation != null)
                {
                    res.FirstParameter = (raidLocation.InitialLocationsCount ?? raidLocation.LocationLevel).ToString();
                    return res;
                }
            }

            return res;
        }

        /// <summary>
        /// Only money, uranium and titanite map to localization keys. Null and any other resource
        /// type give an empty string without calling the localizer.
        /// </summary>
        public static string GetDynamicMineNameByType(ResourceTypeId? resourceTypeId)
        {
            if (!resourceTypeId.HasValue)
            {
                return string.Empty;
            }
            
            var dynamicMineName = string.Empty;
            if (resourceTypeId.HasValue)
            {
                switch (resourceTypeId.Value)
                {
                    case ResourceTypeId.Money:
                    {
                        dynamicMineName = "forms-questInfo-dynamicMineType-money";
                        break;
                    }
                    case ResourceTypeId.Uranium:
                    {
                        dynamicMineName = "forms-questInfo-dynamicMineType-uranium";
                        break;
                    }
                    case ResourceTypeId.Titanite:
                    {
                        dynamicMineName = "forms-questInfo-dynamicMineType-titanite";
                        break;
                    }
                }
            }

            return !string.IsNullOrEmpty(dynamicMineName) ? Localizer.Instance.Localize(dynamicMineName) : string.Empty;
        }

        /// <summary>
        /// A null scene object passes a null type, so the building, technology and troops arguments
        /// are skipped.
        /// </summary>
        public static string GetQuestTitle(Quest quest, QuestState questState, SceneObject requiredSot, bool useText = false)
        {
            return GetQuestTitle(quest, questState, requiredSot != null ? requiredSot.Type : null, useText);
        }

        /// <summary>
        /// Returns 0 for a null scene object, a null state or no building completion. Otherwise the
        /// preview level comes from the object's type and the required building level.
        /// </summary>
        public static int GetRequiredBuildingLevel(UserReadContext user, QuestState questState, SceneObject requiredSceneObject)
        {
            if (requiredSceneObject == null || questState == null)
            {
                return 0;
            }
            
            var completionByBuilding = user.Quests.GetCompletionByBuilding(questState);
            return completionByBuilding != null ? BuildingFormatHelper.GetBuildingPreviewLevel(requiredSceneObject.Type, completionByBuilding.Level) : 0;
        }

        /// <summary>
        /// Any exception from formatting gives an empty title instead of being thrown. This covers
        /// a null format string or a placeholder index above {2}. Example: "Upgrade {0} to level
        /// {1}" with count 1 and level 3 gives the type name and "3".
        /// </summary>
        public static string GetQuestTitle(Quest quest, QuestState questState, SceneObjectType requiredType, bool useText = false)
        {
            var parameters = GetQuestTitleParameters(quest, questState, requiredType, useText);
            string questTitle;
            try
            {
                questTitle = string.Format(parameters.BaseNameString, parameters.FirstParameter, parameters.SecondParameter, parameters.ThirdParameter);
            }
            catch (Exception)
            {
                questTitle = string.Empty;
            }

            return questTitle;
        }

        /// <summary>
        /// Uses the same precedence as GetRequiredSot, then adds stats. A raid location gives -1,
        /// and everything else falls back to the prototype id.
        /// </summary>
        public static int GetQuestIconId(QuestState questState)
        {
            var completions = questState.Completions;
            if (completions == null || completions.Count == 0)
            {
                return questState.PrototypeId; 
            }

            var completion = completions[0];
            if (completion.ByBuilding != null)
            {
                return completion.ByBuilding.SotId;
            }

            if (completion.ByTechnology != null)
            {
                return completion.ByTechnology.SotId;
            }

            if (completion.ByTroops != null)
            {
                return (int)completion.ByTroops.TroopsTypeId;
            }

            if (completion.ByStats != null)
            {
                return (int)completion.ByStats.StatsTypeId;
            }

            if (completion.RaidLocation != null)
            {
                return -1;
            }

            return questState.PrototypeId;
        }

        public static bool IsQuestStateSkipped(QuestState questState)
        {
            // Compares against server time, not local time. A null state or a missing HideUntil
            // gives false, and the state stops counting as skipped once HideUntil has passed.
            return questState != null && questState.HideUntil.HasValue && questState.HideUntil.Value > ServerTime.UtcNow;
        }

        public static bool IsQuestCanBeSkipped(QuestState questState)
        {
            // True only when the first completion is a client completion coded Skipped and the
            // quest is not yet completed. No completions give false.
            return questState.Completions != null && questState.Completions.Count > 0
                   && questState.Completions[0].ByClient != null && questState.Completions[0].ByClient.Code == QuestCompletionByClientCode.Skipped
                   && questState.StateId != QuestStateId.Completed;
        }

        public static int GetMaxDailyQuestsByKindAndVip(DailyQuestKind questKind, int vipLevel)
        {
            // Both tables are indexed by the kind cast to int, and the bonus table is also indexed
            // by vipLevel. Both indexes must be in range. Example: a base limit of 5 and a VIP
            // bonus of 2 give 7.
            var baseMaxQuests = StaticData.Current.DailyQuestData.RefreshLimitByKind[(int)questKind];
            var bonusMaxQuests = StaticData.Current.DailyQuestData.QuestCountBonusByVipLevel[(int)questKind][vipLevel];
            return baseMaxQuests + bonusMaxQuests;
        }

        /// <summary>
        /// At most one kind is locked at a time. Locking a second kind replaces the first, and
        /// unlocking clears whichever kind is set.
        /// </summary>
        private static DailyQuestKind? _lockeddailyType;

        public static void LockDailyUpdating(DailyQuestKind kind)
        {
            _lockeddailyType = kind;
        }

        public static void UnlockDailyUpdating()
        {
            _lockeddailyType = null;
        }

        public static bool CheckDailyQuestsUpdatingLock(DailyQuestKind kind)
        {
            // True only when a kind is locked and it equals the given kind. While nothing is
            // locked, every kind reads as unlocked.
            return _lockeddailyType.HasValue && _lockeddailyType == kind;
        }

        /// <summary>
        /// NoCompleted is 0 and Completed is 1, as chosen by GetQuestCounterType.
        /// </summary>
        public enum QuestsCounterType
        {
            NoCompleted = 0,
            Completed = 1
        }
    }
}
