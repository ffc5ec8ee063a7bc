using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Skills;
using System.Linq;

namespace Assets.Model.Common.Misc
{
    internal static class SkillsHelper
    {
        public static bool IsAvailable(UserReadContext user, SkillType type, Skill skill)
        {
            // The skill is at max level when its level equals the number of level infos; a skill
            // the user does not have counts as level 0.
            var maxLevel = type.LevelInfos.Length;
            var currLevel = (skill != null) ? skill.ConstructionInfo.Level : 0;
            // Every requirement must be satisfied, since All() is used rather than Any(); a
            // null requirement list means no requirements.
            return maxLevel != currLevel && ((type.RequiredSkills == null) || type.RequiredSkills.All(requiredSkill => CheckRequired(requiredSkill, user)));
        }

        public static bool CheckRequired(RequiredSkill requiredSkill, UserReadContext user)
        {
            var skill = user.Skills[requiredSkill.SkillTypeId];
            // Met when the owned skill level is at least the required level; a missing skill never
            // meets it.
            return skill != null && !(skill.ConstructionInfo.Level < requiredSkill.RequiredLevel);
        }

        public static bool IsInProgress(UserReadContext user, int typeId)
        {
            var targetSkill = user.Skills[typeId];
            return targetSkill != null && targetSkill.ConstructionInfo.IsInProgress;
        }

        /// <summary>
        /// A skill's icon index is its icon name, a number; 0 when it is not one.
        /// </summary>
        public static int GetSkillIconIndex(this SkillType type)
        {
            int index;
            return type != null && int.TryParse(type.IconUrl, out index) ? index : 0;
        }
    }
}
