/*
 * Static achievement settings: prize amounts and achievement types.
 */
using System.Linq;
using Assets.Model.Gameplay.Achievements;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Static.Data
{
	public class StaticAchievementData
	{
		[Json("ap")]
		public int[] AchievementPrizes;

		[Json("at")]
		public AchievementType[] AchievementTypes;

        public AchievementType GetAchievementType(AchievementTypeId typeId)
        {
            // Returns null when no type matches and throws when several do.
            return AchievementTypes.SingleOrDefault(at => at.TypeId == typeId);
        }
	}
}
