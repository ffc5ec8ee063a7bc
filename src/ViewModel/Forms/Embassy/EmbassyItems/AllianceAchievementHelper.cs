/*
 * Computes alliance achievement bonuses from static game data: a rating bonus summed over
 * completed levels, and the first level of one type, from a given level up, that grants the user a
 * reward.
 */
using System;
using System.Linq;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Achievements;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Static;

namespace Assets.ViewModel.Forms.Embassy.EmbassyItems
{
    public static class AllianceAchievementHelper
    {
        public static double GetRatingBonus(int[] levels)
        {
            if (levels == null) return 0;

            double res = 0;

            // Index i holds the completed level of type id i + 1; for example, levels {0, 3} skips
            // type 1 and adds the level-3 rating factor of type 2.
            for (int i = 0; i < levels.Length; i++ )
            {
                if (levels[i] ==  0) continue;

                var type = i + 1;
                var typeInfo = StaticData.Current.AllianceData.AchievementTypes.FirstOrDefault(a => (int) a.TypeId == type);

                // Types missing from static data or listed as disabled add nothing.
                if (typeInfo == null || StaticData.Current.AllianceData.DisabledAchievementTypes != null && StaticData.Current.AllianceData.DisabledAchievementTypes.Contains((int)typeInfo.TypeId))
                    continue;

                double val = typeInfo.GetLevelInfo(levels[i]).BonusInfo.BonusAllianceRatingK;

                res += val;
            }

            // The summed factors are returned as a percentage, so a total of 0.05 gives 5.
            return res * 100;
        }

        /// <summary>
        /// The search starts at the given level itself and walks up to the type's level count. It
        /// returns the first bonus with skill points or troops, or null when no such level is
        /// found.
        /// </summary>
        public static AlianceAchievementBonusInfo GetNextUserBonus(AllianceAchievementType type, int level)
        {
            int currentLevel = level;

            do
            {
                var res = type.GetLevelInfo(currentLevel).BonusInfo;
                if (res.BonusUserSkillPoints != 0 || res.BonusUserTroops != null)
                {
                    return res;
                }

                currentLevel++;

            } while (currentLevel <= type.LevelInfos.Count());

            return null;
        }
    }
}
