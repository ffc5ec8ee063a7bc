/*
 * Holds achievement prize values and type definitions. GetAchievementType returns null for an
 * unknown id and throws if two types share one id.
 */
using System.Linq;
using Assets.Model.Gameplay.Achievements;
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Static.Data
{
    public class StaticAchievementData
    {
        [JsonAttribute("ap")] public int[] AchievementPrizes;
        [JsonAttribute("at")] public AchievementType[] AchievementTypes;

        public AchievementType GetAchievementType(AchievementTypeId typeId)
        {
            return AchievementTypes.SingleOrDefault(at => at.TypeId == typeId);
        }
    }
}
