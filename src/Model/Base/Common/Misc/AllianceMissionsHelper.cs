/*
 * Maps alliance mission statistic types to banner asset names, and finds the statistic type of one
 * of the user's alliance missions by id. Preview banners reuse the regular name plus a suffix, so
 * both banner lookups fail the same way for an unmapped type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay.Alliances.Data;

namespace Assets.Model.Base.Common.Misc
{
    public static class AllianceMissionsHelper
    {
        private const string PreviewBannerPostfix = "Preview";

        /// <summary>
        /// Keyed by the enum's int value; only these six types have banners.
        /// </summary>
        private static readonly Dictionary<int, string> BundlesByMissionType = new Dictionary<int, string>
        {
            { (int)AllianceMissionStatsType.QuestsDaily, "AllianceMissionDailyQuests" },
            { (int)AllianceMissionStatsType.EmittersCaptured, "AllianceMissionEmittersCaptured"},
            { (int)AllianceMissionStatsType.RaidsPerformed, "AllianceMissionRaids"},
            { (int)AllianceMissionStatsType.ResourcesRobbed, "AllianceMissionResourceRobber"},
            { (int)AllianceMissionStatsType.TroopsKilled, "AllianceMissionTroopsKilled"},
            { (int)AllianceMissionStatsType.TroopsTrained, "AllianceMissionTroopsTraining"},
        };

        public static string GetBannerName(AllianceMissionStatsType statsType)
        {
            string name;
            if (!BundlesByMissionType.TryGetValue((int)statsType, out name))
            {
                // An unmapped type raises InvalidEnumArgumentException instead of returning null,
                // so callers never receive an empty name.
                throw new InvalidEnumArgumentException("Invalid AllianceMissionStatsType");
            }

            return name;
        }

        public static string GetBannerPreviewName(AllianceMissionStatsType statsType)
        {
            // For example, QuestsDaily becomes "AllianceMissionDailyQuestsPreview".
            return GetBannerName(statsType) + PreviewBannerPostfix;
        }

        public static AllianceMissionStatsType GetMissionStats(UserReadContext user, long missionId)
        {
            // Takes the first mission with a matching id. When none matches, an
            // ArgumentNullException whose message carries the id is thrown.
            var mission = user.Alliance.Missions.GetAllianceMissions().FirstOrDefault(m => m.Id == missionId);
            if (mission == null)
            {
                throw new ArgumentNullException("GetMissionStats. There is no alliance mission with id=" + missionId);
            }

            return mission.StatsType;
        }
    }
}
