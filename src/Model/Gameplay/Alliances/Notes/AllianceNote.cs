/*
 * Public snapshot of one alliance as a note: identity, owner, name and logo, member counts and
 * limit, academy data, languages, achievements, towers, challenges and lifecycle times, with a
 * segment id and revision. Id is the only auto-property; the rest are fields.
 */
using Assets.Model.Gameplay.Misc;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Alliances.Notes
{
	public class AllianceNote : INote
	{
		[Json("g")] public int SegmentId;
		[Json("v")] public long Revision;

		[Json("i")] public long Id { get; set; }
		[Json("o")] public long OwnerUserId;
		[Json("a")] public string Name;
		[Json("f")] public string Logo;
		[Json("m")] public long MembersCount;
		[Json("l")] public long MembersLimit;
		[Json("y")] public Data.AllianceAcademyData AcademyData;
		/// <summary>
		/// Language and AllianceLanguage share one type but are stored under separate keys and are
		/// not tied to each other here.
		/// </summary>
		[Json("n")] public Data.AllianceLanguage Language;
		[Json("z")] public int MobilizersAddedCount;
		[Json("x")] public int MembersAddedByMobilizersCnt;
		[Json("r")] public int? RequiredMemberLevel;
		[Json("c")] public int[] CompletedAchievementLevels;
		[Json("e")] public long TowersCount;
		[Json("w")] public int ChallengesCount;
		[Json("u")] public Data.AllianceLanguage AllianceLanguage;
		[Json("b")] public System.DateTime? CreationTime;
		[Json("h")] public System.DateTime? DeletionTime;
		[Json("s")] public string ShortName;
		// Key chosen in the style of the sibling keys; no copy shows it.
		[Json("ci")] public long? AllianceCityId;
	}
}
