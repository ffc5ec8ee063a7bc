/*
 * Serialized tournament progress for a quest: the user's rating position, league and group; the
 * superleague position; the alliance's position, league and member count; gathered and overall
 * points with their multipliers; alliance resources; and the tournament start and end dates.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Alliances.Cities.Data;
using Assets.Model.Base.Gameplay.Quests.Data;
using JsonProperty = Assets.Serialization.JsonAttribute;

namespace Assets.Model.Base.Gameplay.Quests.Completions
{
	public class QuestCompletionTournament
	{
		/// <summary>
		/// Rating positions start at -1 on a new instance, so 0 is not the unset value.
		/// </summary>
		[JsonProperty("rp")] public int UserRatingPosition = -1;

		[JsonProperty("l")] public int UserLeague;
		[JsonProperty("g")] public int? UserGroup;
		[JsonProperty("slp")] public int SuperLeagueRatingPosition = -1;
		[JsonProperty("ts")] public bool SetTournamentStats;

		[JsonProperty("arp")] public int AllianceRatingPosition = -1;
		[JsonProperty("al")] public int AllianceLeague;
		[JsonProperty("amc")] public long AllianceMembersCount;

		[JsonProperty("gp")]
		public List<TournamentStatisticsItem> GatheredUserPoints;

		[JsonProperty("au")] public double AllianceUserPoints;
		[JsonProperty("ga")] public long AllianceOverallPoints;
		[JsonProperty("go")] public long OverallPoints;
		[JsonProperty("gm")] public double GlobalMultiplier;
		[JsonProperty("am")] public double AllianceMultiplier;
		[JsonProperty("ar")] public AllianceResources AllianceResources;
		[JsonProperty("sd")] public DateTime TournamentStartDate;
		[JsonProperty("ed")] public DateTime TournamentEndDate;
	}
}
