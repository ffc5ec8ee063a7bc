/*
 * Static alliance settings read from JSON: creation prices, size and request limits, minimum
 * levels, mobilizer parameters, message limits, extensions, achievements, renaming price,
 * permissions per member rank and mission step data. Apart from an achievement type lookup, it
 * only holds values.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Gameplay.Achievements;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.Model.Gameplay.Common;
using Assets.Serialization;

using Assets.Model.Base.Gameplay.Common;
namespace Assets.Model.Gameplay.Static.Data
{
	public class StaticAllianceData
	{
		[Json("p")]
		public long AllianceCreationGoldMoneyPrice;

		[Json("a")]
		public long AllianceCreationAdvancedLogoPrice;

		[Json("c")]
		public int DefaultAllianceSize;

		[Json("m")]
		public int MaximumUserPendingRequestsNumber;

		[Json("i")]
		public int MaximumInvitationsNumber;

		[Json("q")]
		public int MaximumRequestsNumber;

		[Json("g")]
		public int GlobalStatusesLimit;

		[Json("l")]
		public int MinimumMemberLevel;

		[Json("x")]
		public int MinimumOwnerLevel;

		[Json("y")]
		public int DiplomacyInfoItemsLimit;

		[Json("mc")]
		public int MobilizersNeededForUpgrade;

		[Json("mm")]
		public int MaxMemebersAddedByMobilizers;

		[Json("ml")]
		public int FirstMobilzerUserLevel;

		[Json("mlp")]
		public int MobilizerLevelPeriod;

		[Json("mco")]
		public int MobilizerCount;

		[Json("ll")]
		public int LeaderMessagesDailyLimit;

		[Json("dl")]
		public int DeputyMessagesDailyLimit;

		[Json("e")]
		public AllianceExtension[] AllianceExtensions;

		[Json("t")]
		public AllianceAchievementType[] AchievementTypes;

		/// <summary>
		/// GetAchievementType does not consult this list.
		/// </summary>
		[Json("da")]
		public int[] DisabledAchievementTypes;

		[Json("ub")]
		public int MaximumTowerUpdatesBelow50Level;

		[Json("ua")]
		public int MaximumTowerUpdatesAbove50Level;

		[Json("d")]
		public int DaysBeforeAccessToAchievements;

		[Json("r")]
		public Resources RenamingPrice;

		/// <summary>
		/// Maps a member rank to its AlliancePermissionType.
		/// </summary>
		[Json("rp")]
		public Dictionary<AllianceMemberRankId, AlliancePermissionType> PermissionByRank;

		public AllianceAchievementType GetAchievementType(AllianceAchievementTypeId typeId)
		{
			// Returns null when no achievement type has this id and throws if several share it.
			return AchievementTypes.SingleOrDefault(at => at.TypeId == typeId);
		}

        /// <summary>
        /// These two fields use JsonAttribute, the full name of the attribute written as Json
        /// elsewhere.
        /// </summary>
        [JsonAttribute("bbs")] public List<int> MissionItemIdByStep;

        /// <summary>
        /// Keyed by stats type id, each with a list of step values.
        /// </summary>
        [JsonAttribute("sbt")] public Dictionary<int, List<double>> MissionStepsByStatsType;
	}
}
