/*
 * Prerequisite entry of a skill type: another skill type and the minimum level needed in it.
 */
using Assets.Serialization;

namespace Assets.Model.Gameplay.Skills
{
	public class RequiredSkill
	{
		[Json("i")]
		public int SkillTypeId;

		[Json("l")]
		public int RequiredLevel;
	}
}
