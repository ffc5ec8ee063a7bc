/*
 * Serialized per-user skill state: the skill list, the unspent points and the discard count, under
 * short JSON keys. Update copies the scalars from a newer copy and merges Skills by TypeId,
 * enqueuing OnChanged from both callbacks it passes. CalcHash folds the three fields into one
 * value.
 */
using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Users;
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Skills
{
    public class UserSkillData : IUpdatable<UserSkillData>
    {
        [JsonAttribute("s")] public List<Skill> Skills;
        [JsonAttribute("p")] public int SkillPoints;
        [JsonAttribute("d")] public int PointDiscardsCount;

        public void Update(UserEditContext user, UserSkillData other)
        {
            SkillPoints = other.SkillPoints;
            PointDiscardsCount = other.PointDiscardsCount;

            UpdatableUtils.UpdateAll(user, ref Skills, other.Skills, (t, o) => t.TypeId == o.TypeId,
                (u, skill) =>
                {
                    u.Skills.OnChanged.Enqueue(skill);
                },
                (u, skill) =>
                {
                    u.Skills.OnChanged.Enqueue(skill);
                });
        }

        public int CalcHash()
        {
            var hash = 0;

            // Each step multiplies by 397 and then XORs, so the field order is part of the hash.
            // Reordering these lines changes every result.
            hash = hash*397 ^ SkillPoints;
            hash = hash*397 ^ PointDiscardsCount;
            hash = hash*397 ^ UpdatableUtils.CalcHash(Skills, o => o.CalcHash());

            return hash;
        }
    }
}
