/*
 * Serialized skill state of a user: the skill list, unspent points and the discard count.
 */
using System.Collections.Generic;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Skills
{
	public class UserSkillData : IUpdatable<UserSkillData>
	{
		[Json("s")]
		public List<Skill> Skills;

		[Json("p")]
		public int SkillPoints;

		[Json("d")]
		public int PointDiscardsCount;

		public void Update(UserEditContext user, UserSkillData other)
		{
			SkillPoints = other.SkillPoints;
			PointDiscardsCount = other.PointDiscardsCount;
			// Skills are matched by TypeId when merging, and both callbacks raise OnChanged for
			// the affected skill.
			UpdatableUtils.Update(user, ref Skills, other.Skills, (t, o) => t.TypeId == o.TypeId,
                (u, skill) => u.Skills.OnChanged.Enqueue(skill),
                (u, skill) => u.Skills.OnChanged.Enqueue(skill));
		}

		public int CalcHash()
		{
			// Combines the fields with the same multiply-by-397 and xor pattern as Skill.CalcHash.
			var hash = SkillPoints;
			hash = hash * 397 ^ PointDiscardsCount;
			hash = hash * 397 ^ UpdatableUtils.CalcHash(Skills, o => o.CalcHash());
			return hash;
		}
	}
}
