/*
 * Describes alliance achievement types: display texts, a target value and bonus fields at the top
 * level, plus per-level entries that carry their own texts, value and a nested bonus record. The
 * per-level bonus record repeats the top-level bonus fields under its own keys and adds further
 * bonus amounts.
 */
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Troops;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Achievements
{
	/// <summary>
	/// Implements ILeveledTypeInfo over the level info class. LevelInfos is a property, while the
	/// other members are fields.
	/// </summary>
	public class AllianceAchievementType : ILeveledTypeInfo<AllianceAchievementLevelInfo>
	{
		[Json("i")]
		public AllianceAchievementTypeId TypeId;

		[Json("n")]
		public LocalizedText TextName;

		[Json("g")]
		public LocalizedText TextGoal;

		[Json("p")]
		public LocalizedText TextProgress;

		[Json("c")]
		public LocalizedText TextCompleted;

		[Json("a")]
		public LocalizedText TextAllianceBonus;

		[Json("u")]
		public LocalizedText TextUserBonus;

		[Json("v")]
		public long Value;

		[Json("ba")]
		public double BonusAllianceRatingK;

		[Json("bs")]
		public int BonusUserSkillPoints;

		[Json("bt")]
		public Troops.Troops BonusUserTroops;

		/// <summary>
		/// Nullable, so a missing artifact bonus is told apart from id 0.
		/// </summary>
		[Json("br")]
		public int? BonusArtifactTypeId;


		[Json("ti")]
		public AllianceAchievementLevelInfo TypeInfo;

		[Json("li")]
		public AllianceAchievementLevelInfo[] LevelInfos { get; set; }
	}

	public class AllianceAchievementLevelInfo
	{
		[Json("v")]
		public long Value;

		[Json("a")]
		public LocalizedText TextAllianceBonus;

		[Json("u")]
		public LocalizedText TextUserBonus;

		[Json("g")]
		public bool GoldLevel;

		/// <summary>
		/// Nullable, so an absent value differs from level 0.
		/// </summary>
		[Json("o")]
		public int? OldLevel;

		[Json("b")]
		public AlianceAchievementBonusInfo BonusInfo;
	}

	/// <summary>
	/// Keys here are single letters and differ from the two-letter keys the same bonuses use on
	/// AllianceAchievementType, for example "r" here versus "ba" for the rating factor.
	/// </summary>
	public class AlianceAchievementBonusInfo
	{
		[Json("r")]
		public double BonusAllianceRatingK;

		[Json("s")]
		public int BonusUserSkillPoints;

		[Json("t")]
		public Troops.Troops BonusUserTroops;

		[Json("a")]
		public int? BonusArtifactTypeId;

		[Json("m")]
		public double AntigenBonus;

		[Json("o")]
		public double AttackBonus;

		[Json("d")]
		public double DefenseBonus;

		[Json("f")]
		public double InfluencePoints;
	}
}
