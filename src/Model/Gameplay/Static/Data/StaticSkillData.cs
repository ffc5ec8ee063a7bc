/*
 * Holds skill types and skill-point settings from JSON. GetSkillType uses SingleOrDefault, so it
 * returns default when no type has the id and throws when two share it.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Skills;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Static.Data
{
	public class StaticSkillData
	{
		[Json("s")]
		public List<SkillType> SkillTypes;

		[Json("r")]
		public int SkillPointsForRaidLocationLevel;

		[Json("d")]
		public Resources[] PointsDiscardPriceByAttempt;

		[Json("p")]
		public Dictionary<int, int> SkillPointsPerLevel;

		public SkillType GetSkillType(int typeId)
		{
			return SkillTypes.SingleOrDefault(s => s.Id == typeId);
		}
	}
}
