/*
 * Serialized record of one alliance achievement type, with its accumulated value and the level it
 * has reached.
 */
using Assets.Model.Gameplay.Achievements;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Alliances.Data {
    public class AllianceAchievement {
        [Json("i")] public AllianceAchievementTypeId TypeId;
        [Json("v")] public long Value;
        [Json("c")] public int Level;
    }
}
