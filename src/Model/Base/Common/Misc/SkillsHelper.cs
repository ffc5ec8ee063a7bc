/*
 * Computes skill state, availability, and the bonus and upgrade-time texts shown for a skill, from
 * the user's skills and the skill type's per-level data. Levels are numbered from 1, and
 * GetLevelInfo supplies the data for a level number; a null result makes the text helpers return
 * empty strings. Limit-style effects (occupied locations, extra robberies) use
 * StartSkillLevelWithBonus to find the first level that grants anything, while other effects
 * describe the rounded value of the current or next level. Colored bonus texts take the form
 * [colorCode]label[-] value.
 */
using System;
using System.Linq;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Skills;

namespace Assets.Model.Base.Common.Misc
{
    internal static class SkillsHelper
    {
        /// <summary>
        /// Undeveloped means there is no skill object, Unresearced a skill at level 0, Upgradable
        /// one above level 0 that is not maxed, and MaxLevel one flagged as maxed.
        /// </summary>
        public enum SkillState
        {
            Undeveloped,
            Unresearced,
            Upgradable,
            MaxLevel
        }

        //------------------------------------------------

        public static SkillState GetSkillState(Skill skill)
        {
            if (skill == null)
            {
                return SkillState.Undeveloped;
            }

            // Max level is checked before the level count, so a maxed skill never reports
            // Upgradable.
            if (skill.IsMaxLevel)
            {
                return SkillState.MaxLevel;
            }

            return skill.ConstructionInfo.Level > 0 ? SkillState.Upgradable : SkillState.Unresearced;
        }

        /// <summary>
        /// A skill is available while it is below the number of the type's level infos and every
        /// required skill is met; a null skill counts as level 0.
        /// </summary>
        public static bool IsAvailable(UserReadContext user, SkillType type, Skill skill)
        {
            var maxLevel = type.LevelInfos.Length;
            var currLevel = skill != null ? skill.ConstructionInfo.Level : 0;
            
            // Every requirement must be satisfied, so no required skill may fail the check.
            // A null requirement list means the skill is always available below max level.
            return 
                maxLevel != currLevel && 
                (type.RequiredSkills == null ||
                !AotFixes.AotAny(type.RequiredSkills.Where(
                    requiredSkill => !CheckRequired(requiredSkill, user))));
        }

        /// <summary>
        /// A required skill that the user lacks counts as unmet; otherwise its level must reach the
        /// required level.
        /// </summary>
        public static bool CheckRequired(RequiredSkill requiredSkill, UserReadContext user)
        {
            var userSkill = user.Skills[requiredSkill.SkillTypeId];
            return
                userSkill != null &&
                userSkill.ConstructionInfo.Level >=
                requiredSkill.RequiredLevel;
        }

        public static bool IsInProgress(UserReadContext user, int typeId)
        {
            // A skill the user does not have is never reported as in progress.
            var skill = user.Skills[typeId];
            if (skill == null) return false;
            return skill.ConstructionInfo.IsInProgress;
        }
        
        /// <summary>
        /// Describes what the next level gives; the result is empty at the last level, for
        /// echelons, for unlisted effect types, or when level data is missing.
        /// </summary>
        public static string GetNextLevelBonusText(SkillType skillType, int currLevel, bool isEchelon, string colorCode)
        {
            if (skillType == null || currLevel == skillType.LevelsCount || isEchelon)
            {
                return string.Empty;
            }
           
            var nextLevelBonus = string.Empty;
            var hasCurrentBonus = currLevel > 0;

            switch (skillType.EffectTypeId)
            {
                case SkillEffectTypeId.OccupiedLocationsLimit:
                case SkillEffectTypeId.AdditionalRobberyCount:
                {
                    // Limit effects always describe the first level that grants a bonus, whatever
                    // currLevel is; with effect values 0, 0 and 1 that is level 3, shown with its
                    // value 1.
                    var startSkillLevelWithBonus = StartSkillLevelWithBonus(skillType);
                    var levelInfo = skillType.GetLevelInfo<SkillLevelInfo>(startSkillLevelWithBonus);

                    if(levelInfo == null)
                    {
                        return string.Empty;
                    }

                    return string.Format(
                        Localizer.Instance.Localize(
                            skillType.EffectTypeId == SkillEffectTypeId.OccupiedLocationsLimit
                                ? "popup-skillInfo-occupiedLocationLimit-afterUpgradingToLevel-additionalLocations"
                                : "popup-skillInfo-robbery-afterUpgradingToLevel-additionalRobbery"),
                        startSkillLevelWithBonus, Math.Round(levelInfo.EffectValue, 3));
                }

                case SkillEffectTypeId.TroopsMovementSpeed:
                case SkillEffectTypeId.TechnologyResearchSpeed:
                case SkillEffectTypeId.CyborgsCount:
                case SkillEffectTypeId.BuildingRepairSpeed:
                case SkillEffectTypeId.BattleExperience:
                    // Increasing effects use a first-bonus key at level 0 and a next-bonus key
                    // after that.
                    nextLevelBonus = hasCurrentBonus ? "popup-skillInfo-nextBonus" : "popup-skillInfo-firstBonus";
                    break;


                case SkillEffectTypeId.TroopsTrainingSpeed:
                case SkillEffectTypeId.TroopsResourcesConsumtion:
                case SkillEffectTypeId.MutationCost:
                    // Effects that lower a cost, a duration or a consumption use the
                    // decreasing-bonus keys, chosen the same way.
                    nextLevelBonus = hasCurrentBonus
                        ? "popup-skillInfo-nextDecreasingBonus"
                        : "popup-skillInfo-firstDecreasingBonus";
                    break;
            }
 
            // Levels are 1-based, so the next level's data is at currLevel + 1.
            var nextLevelInfo = skillType.GetLevelInfo<SkillLevelInfo>(currLevel + 1);
            
            if(nextLevelInfo == null)
            {
                return string.Empty;
            }

            var bonusValue = string.Format(
                Localizer.Instance.Localize("forms-GlobalMission-totalCollectedBonusPercent"),
                Math.Round(nextLevelInfo.EffectValue, 3));

            // An unlisted effect type leaves the key empty and yields no text, even when the level
            // data was found.
            return nextLevelBonus == string.Empty
                ? string.Empty
                : string.Format("[{0}]{1}[-] {2}", colorCode,
                    Localizer.Instance.Localize(nextLevelBonus), bonusValue);
        }

        /// <summary>
        /// Describes the bonus at the current level; the result is empty at level 0, for echelons,
        /// when level data is missing, or for unlisted effect types.
        /// </summary>
        public static string GetCurrentBonusText(SkillType skillType, int currLevel, bool isEchelon, string colorCode)
        {
            if (skillType == null || currLevel == 0 || isEchelon)
            {
                return string.Empty;
            }
            
            var levelInfo = skillType.GetLevelInfo<SkillLevelInfo>(currLevel);

            if(levelInfo == null)
            {
                return string.Empty;
            }

            var bonusValueRounded = Math.Round(levelInfo.EffectValue, 3);
            var bonusValue =
                string.Format(Localizer.Instance.Localize("forms-GlobalMission-totalCollectedBonusPercent"),
                              bonusValueRounded);

            var currentLevelBonus = string.Empty;

            switch (skillType.EffectTypeId)
            {
                case SkillEffectTypeId.OccupiedLocationsLimit:
                case SkillEffectTypeId.AdditionalRobberyCount:
                {
                    // For limit effects the text carries the bare rounded value without color
                    // markup, and only from the first bonus level on; with a start level of 3,
                    // level 2 gets nothing.
                    var startSkillLevelWithBonus = StartSkillLevelWithBonus(skillType);
                    currentLevelBonus = string.Format(
                        Localizer.Instance.Localize(
                            skillType.EffectTypeId == SkillEffectTypeId.OccupiedLocationsLimit
                                ? "popup-skillInfo-occupiedLocationLimit-currentBonus-additionalLocations"
                                : "popup-skillInfo-robbery-currentBonus-additionalRobbery"), bonusValueRounded);

                    return currLevel >= startSkillLevelWithBonus ? currentLevelBonus : string.Empty;
                }

                case SkillEffectTypeId.TroopsMovementSpeed:
                case SkillEffectTypeId.TechnologyResearchSpeed:
                case SkillEffectTypeId.CyborgsCount:
                case SkillEffectTypeId.BuildingRepairSpeed:
                case SkillEffectTypeId.BattleExperience:
                    currentLevelBonus = "popup-skillInfo-currentBonus";
                    break;

                case SkillEffectTypeId.TroopsTrainingSpeed:
                case SkillEffectTypeId.TroopsResourcesConsumtion:
                case SkillEffectTypeId.MutationCost:
                    currentLevelBonus = "popup-skillInfo-currentDecreasingBonus";
                    break;
            }

            return currentLevelBonus == string.Empty
                ? currentLevelBonus
                : string.Format("[{0}]{1}[-] {2}",
                                colorCode,
                                Localizer.Instance.Localize(currentLevelBonus),
                                bonusValue);
        }

        /// <summary>
        /// Finds the lowest level number, from 1 up to the number of level infos, whose effect
        /// value is positive; it returns 0 when there is none or when level data is missing.
        /// </summary>
        private static int StartSkillLevelWithBonus(SkillType skillType)
        {
            if (skillType == null || skillType.LevelInfos == null)
            {
                return 0;
            }

            for (var levelNumber = 1; levelNumber <= skillType.LevelInfos.Length; levelNumber++)
            {
                var levelInfo = skillType.GetLevelInfo<SkillLevelInfo>(levelNumber);

                if(levelInfo != null && levelInfo.EffectValue > 0.0)
                {
                    return levelNumber;
                }
            }

            return 0;
        }

        /// <summary>
        /// Shows the remaining time of an upgrade already running, or else the full duration of the
        /// next level's improvement. A missing skill is treated as not running, and a maxed skill
        /// gets no text.
        /// </summary>
        public static string GetUpgradeTime(Skill skill, SkillType skillType, int currLevel)
        {
            bool isSkillExists = skill != null;

            if (skillType == null || (isSkillExists && skill.IsMaxLevel))
            {
                return string.Empty;
            }

            // An in-progress upgrade without a remaining time falls back to the next level's
            // duration.
            bool isInProgress = isSkillExists && skill.ConstructionInfo.IsInProgress &&
                                skill.ConstructionInfo.LeftTime != null;

            var nextLevelInfo = skillType.GetLevelInfo<SkillLevelInfo>(currLevel + 1);

            if(nextLevelInfo == null)
            {
                return string.Empty;
            }

            var timeSpan = isInProgress
                ? skill.ConstructionInfo.LeftTime.Value
                : System.TimeSpan.FromSeconds(nextLevelInfo.ImprovementSeconds);

            return DateFormatHelper.GetDateTimeString(timeSpan, DateFormatModes.Short, false, false, false, false);
        }
    }
}
