/*
 * Per-level data of a skill type: its effect value and research duration in seconds.
 */
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Skills
{
	public class SkillLevelInfo
	{
		[Json("v")]
		public double EffectValue;

		[Json("t")]
		public long ImprovementSeconds;
	}
}
