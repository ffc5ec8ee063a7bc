/*
 * Serialized quest definition. It covers identity, category and weight; display texts, voice links
 * and pictures; fixed and selectable bonuses; tournament reward tables and settings; deposit
 * discounts and gift box pictures; global mission bonus texts; and the daily quest classification.
 * Every field has a short JSON key, and most are annotated as possibly null.
 */
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using JetBrains.Annotations;
using Assets.Model.Gameplay.Quests.Data;
using JsonProperty = Assets.Serialization.JsonAttribute;

namespace Assets.Model.Base.Gameplay.Quests.Data
{
	public class Quest
	{
		[JsonProperty("l")] public int Id;

		[JsonProperty("i")] public int PrototypeId;

		[JsonProperty("c")] public QuestCategoryId CategoryId;

		[JsonProperty("a")] public int Weight;

		/// <summary>
		/// A nullable platform id, null when the quest sets no platform.
		/// </summary>
		[JsonProperty("hc"), CanBeNull] public QuestPlatformId? HideOnClient;

		[JsonProperty("u"), CanBeNull] public string IconUrl;
		[JsonProperty("p"), CanBeNull] public string PictureUrl;
		[JsonProperty("ium"), CanBeNull] public string IconUrlMobile;

		[JsonProperty("h"), CanBeNull] public string NewWindowUrl;

		[JsonProperty("n")] public LocalizedText Name;

		[JsonProperty("t")] public LocalizedText Text;
		[JsonProperty("s")] public LocalizedText[] TextSteps;

		[JsonProperty("r"), CanBeNull] public LocalizedText IntroText;

		[JsonProperty("v"), CanBeNull] public LocalizedText IntroVoiceUrl;

		[JsonProperty("o"), CanBeNull] public LocalizedText OutroText;

		[JsonProperty("w"), CanBeNull] public LocalizedText OutroVoiceUrl;
		
		[JsonProperty("g"), CanBeNull] public LocalizedText OutroText2;

		[JsonProperty("e"), CanBeNull] public LocalizedText OutroVoiceUrl2;
		
		/// <summary>
		/// The fixed prize. The selectable bonus ids chosen at close time are passed with the quest
		/// to AddReward in CloseQuestsCmd.
		/// </summary>
		[JsonProperty("b"), CanBeNull] public UserPrize Bonuses;

		[JsonProperty("sb"), CanBeNull] public System.Collections.Generic.List<SelectableBonusSlot> SelectableBonuses;

		/// <summary>
		/// A table from tournament points to a double coefficient.
		/// </summary>
		[JsonProperty("bcp"), CanBeNull] public Scale<long, double> TournamentPointsToBonusCoeff;

		[JsonProperty("apc"), CanBeNull] public System.Collections.Generic.List<AllianceCoeffScale> TournamentAlliancePointsToBonusCoeff;

		/// <summary>
		/// These list-valued BonusScale tables map points or ratings to prize lists, and
		/// ScaleBonuses can build a scaled, floored copy of any one of them.
		/// </summary>
		[JsonProperty("ubs"), CanBeNull] public System.Collections.Generic.List<BonusScale> TournamentUserPointsBonuses;

		[JsonProperty("lrb"), CanBeNull] public System.Collections.Generic.List<BonusScale> TournamentUserRatingToBonuses;

		[JsonProperty("grb"), CanBeNull] public System.Collections.Generic.List<TournamentUserGroup> TournamentGroupRatingBonuses;

		/// <summary>
		/// The superleague uses a single table, unlike the list-valued tables around it.
		/// </summary>
		[JsonProperty("slb"), CanBeNull] public BonusScale TournamentSuperleagueBonuses;

		[JsonProperty("abs"), CanBeNull] public System.Collections.Generic.List<BonusScale> TournamentAlliancePointsBonuses;

		[JsonProperty("arb"), CanBeNull] public System.Collections.Generic.List<BonusScale> TournamentAllianceRatingBonuses;

		/// <summary>
		/// Value-type fields such as this bool and the ints below cannot hold null despite the
		/// annotation, so an absent value reads as false or 0.
		/// </summary>
		[JsonProperty("at"), CanBeNull] public bool TournamentForAlliances;

		[JsonProperty("up"), CanBeNull] public int UserRequiredPoints;

		[JsonProperty("sw"), CanBeNull]
		public System.Collections.Generic.List<TournamentStatisticsItem> StatisticsWeights;

		/// <summary>
		/// An array of alliance counts, one entry per array index.
		/// </summary>
		[JsonProperty("al"), CanBeNull] public int[] TournamentAlliancesPerLeague;

		[JsonProperty("ti"), CanBeNull] public int TournamentColorIndex;

		[JsonProperty("tc"), CanBeNull] public TournamentComplexity TournamentComplexity;
		[JsonProperty("tl"), CanBeNull] public TournamentLength TournamentLength;

		[JsonProperty("d"), CanBeNull] public System.Collections.Generic.List<QuestDepositDiscount> DepositDiscounts;

		[JsonProperty("bp"), CanBeNull] public double BonusPercents;
		/// <summary>
		/// Three gift box picture settings, one each for titanite, uranium and money boxes.
		/// </summary>
		[JsonProperty("pt"), CanBeNull] public QuestGiftBoxData TitaniteBoxPicture;
		[JsonProperty("pu"), CanBeNull] public QuestGiftBoxData UraniumBoxPicture;
		[JsonProperty("pm"), CanBeNull] public QuestGiftBoxData MoneyBoxPicture;

		[JsonProperty("pb"), CanBeNull]
		public string BoxesBonusPicture;

		[JsonProperty("pp"), CanBeNull]
		public string ProgressBarPicture;

		/// <summary>
		/// Name, description and icon link for a global mission bonus.
		/// </summary>
		[JsonProperty("gn"), CanBeNull] public LocalizedText GlobalMissionBonusName;

		[JsonProperty("gd"), CanBeNull] public LocalizedText GlobalMissionBonusDescription;
		[JsonProperty("gu"), CanBeNull] public string GlobalMissionBonusIconUrl;
		
		/// <summary>
		/// Nullable, so a quest can leave its daily type, kind and rareness unset.
		/// </summary>
		[JsonProperty("dt"), CanBeNull] public int? DailyQuestTypeId;
		[JsonProperty("dk"), CanBeNull] public DailyQuestKind? DailyQuestKind;
		[JsonProperty("dr"), CanBeNull] public DailyQuestRareness? DailyQuestRareness;
	}
}
