/*
 * Serialized list of alliance achievements, plus a flag telling whether achievement levels are
 * enabled.
 */
using System.Collections.Generic;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Alliances.Data {
    public class AllianceAchievementData {
        [Json("l")] public bool AchievementLevelsEnabled;
        [Json("a")] public List<AllianceAchievement> Achievements;
    }
}
