/*
 * Maps alliance mission stats types to banner bundle names and reads mission data from a user's
 * alliance: looking up a mission's stats type by id and finding a completed mission.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using Assets.Model.Gameplay.Alliances.Data;
using JetBrains.Annotations;
using System.Linq;
using Assets.Model.Base.Gameplay.Alliances.Data;

#endregion

namespace Assets.ViewModel.Base.Common.Misc {
	public static class AllianceMissionsHelper {
		private const string PreviewBannerPostfix = "Preview";

		/// <summary>
		/// Localization keys for the sort choices of the alliance mission form.
		/// </summary>
		public static readonly string[] SortingListStrings = {
			"forms-allianceMissionForm-sort-byPoint",
			"forms-allianceMissionForm-sort-byRank",
			"forms-allianceMissionForm-sort-byLevel",
			"forms-allianceMissionForm-sort-byName"
		};

		/// <summary>
		/// Keyed by the enum's integer value; a stats type with no entry here makes GetBannerName
		/// throw, so a new type needs an entry.
		/// </summary>
		private static readonly Dictionary<int, string> BundlesByMissionType = new Dictionary<int, string> {
            {(int)AllianceMissionStatsType.DailyQuests, "AllianceMissionDailyQuests"},
            {(int)AllianceMissionStatsType.EmittersCaptured, "AllianceMissionEmittersCaptured"},
            {(int)AllianceMissionStatsType.Raids, "AllianceMissionRaids"},
            {(int)AllianceMissionStatsType.ResourceRobber, "AllianceMissionResourceRobber"},
            {(int)AllianceMissionStatsType.TroopsKilled, "AllianceMissionTroopsKilled"},
            {(int)AllianceMissionStatsType.TroopsTraining, "AllianceMissionTroopsTraining"},
        };

		[NotNull]
		public static string GetBannerName(AllianceMissionStatsType statsType) {
			string result;

			if (!BundlesByMissionType.TryGetValue((int) statsType, out result)) {
				throw new InvalidEnumArgumentException("Invalid AllianceMissionStatsType");
			}

			return result;
		}

		[NotNull]
		public static string GetBannerPreviewName(AllianceMissionStatsType statsType) {
			// Appends the suffix to the bundle name, e.g. Raids gives AllianceMissionRaidsPreview.
			return GetBannerName(statsType) + PreviewBannerPostfix;
		}

		public static AllianceMissionStatsType GetMissionStats(
			[NotNull] Model.Gameplay.UserReadContext user, long missionId
			) {
			var mission = user.Alliance.Missions.GetAllianceMission(missionId);

			// A missing id throws instead of returning a default stats type.
			if (mission == null) {
				throw new ArgumentNullException("GetMissionStats. There is no alliance mission with id=" + missionId);
			}

			return mission.StatsType;
		}

		[CanBeNull]
		public static AllianceMission GetCompletedAllianceMission(
			[NotNull] Model.Gameplay.UserReadContext user
			) {
			var alliance = user.Alliance;
			// Takes the last completed mission in the order the collection returns them, or null
			// when none is completed.
			return alliance.Missions.GetAllianceMissions().LastOrDefault(m => m.MissionState == AllianceMissionState.Completed);
		}
	}
}
