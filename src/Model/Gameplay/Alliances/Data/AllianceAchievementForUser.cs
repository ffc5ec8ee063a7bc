/*
 * Per-user state of one alliance achievement type. It can be refreshed in place from a newer copy
 * and reduced to a combined hash of its fields.
 */
using Assets.Model.Gameplay.Achievements;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Alliances.Data {
    public class AllianceAchievementForUser : IUpdatable<AllianceAchievementForUser> {
        [Json("i")] public AllianceAchievementTypeId TypeId;
        [Json("l")] public long CompletedAllianceId;
        [Json("c")] public int Level;
        [Json("b")] public int BonusAppliedLevel;
        [Json("a")] public bool Active;


        /// <summary>
        /// TypeId is left unchanged; only the state fields are copied.
        /// </summary>
        public void Update(UserEditContext user, AllianceAchievementForUser other) {
            CompletedAllianceId = other.CompletedAllianceId;
            Level = other.Level;
            BonusAppliedLevel = other.BonusAppliedLevel;
            Active = other.Active;
        }


        public int CalcHash() {
            // Each step multiplies by 397 and xors in the next field, and int overflow wraps in
            // the default unchecked context. For example, TypeId 1 and Level 2 give 1*397 ^ 2 =
            // 399 after the second step.
            var result = (int)TypeId;
            result = result * 397 ^ Level;
            result = result * 397 ^ BonusAppliedLevel;
            result = result * 397 ^ Active.GetHashCode();
            result = result * 397 ^ CompletedAllianceId.GetHashCode();
            return result;
        }


        public bool HasLevel() {
            return Level > 0;
        }


        public bool BonusNotApplied {
            // True when a level has been reached but the applied bonus lags behind it. Level 3
            // with BonusAppliedLevel 2 gives true, and Level 0 always gives false.
            get { return Level > 0 && BonusAppliedLevel < Level; }
        }
    }
}
