/*
 * Definition of a quest as read from serialized data. It holds identity, category and weight,
 * display texts and media links, the base reward, deposit discounts, and optional settings for
 * daily quests and tournaments. Each field is bound to a short JSON key by the Json attribute.
 * Nullable fields may be absent. The class has no behaviour of its own; other code only reads its
 * fields.
 */
using JetBrains.Annotations;
using System.Collections.Generic;
using Assets.Model.Common.Localization;
using Assets.Serialization;

using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Base.Gameplay.Quests.Completions;
namespace Assets.Model.Gameplay.Quests.Data
{
    public class Quest
    {
        /// <summary>
        /// QuestState stores the same two numbers under the same keys "l" and "i".
        /// QuestState.Update looks the quest up by Id and then switches on its PrototypeId.
        /// </summary>
        [Json("l")]
        public int Id;

        [Json("i")]
        public int PrototypeId;

        [Json("c")]
        public QuestCategoryId CategoryId;

        [Json("a")]
        public int Weight;

        [Json("u")]
        public string IconUrl;

        [Json("p")]
        public string PictureUrl;

        [Json("h")]
        public string NewWindowUrl;

        [Json("n")]
        public LocalizedText Name;

        [Json("t")]
        public LocalizedText Text;

        [Json("s")]
        public LocalizedText[] TextSteps;

        [Json("r")]
        public LocalizedText IntroText;

        [Json("v")]
        public LocalizedText IntroVoiceUrl;

        [Json("o")]
        public LocalizedText OutroText;

        [Json("w")]
        public LocalizedText OutroVoiceUrl;

        [Json("g")]
        public LocalizedText OutroText2;

        [Json("e")]
        public LocalizedText OutroVoiceUrl2;

        /// <summary>
        /// This is the base reward. QuestBonuses.Merge, ScaleByCount and ScaleMinMax each work on a
        /// Clone of a bundle, so they return a new bundle rather than editing this one.
        /// </summary>
        [Json("b")]
        public QuestBonuses Bonuses;

        /// <summary>
        /// Each slot holds its own list of QuestBonuses. QuestState carries a list of the same type
        /// under the same key "sb".
        /// </summary>
        [Json("sb")]
        public List<SelectableBonusSlot> SelectableBonuses;

        [Json("d")]
        public List<QuestDepositDiscount> DepositDiscounts;

        #region APEIRON

        /// <summary>
        /// A double, so the percentage can be fractional.
        /// </summary>
        [Json("bp")]
        public double BonusPercents;
        [Json("pt")]
        public QuestGiftBoxData TitaniteBoxPicture;
        [Json("pu")]
        public QuestGiftBoxData UraniumBoxPicture;
        [Json("pm")]
        public QuestGiftBoxData MoneyBoxPicture;
        [Json("pb")]
        public string BoxesBonusPicture;
        [Json("pp")]
        public string ProgressBarPicture;
        [Json("gn")]
        public LocalizedText GlobalMissionBonusName;
        [Json("gd")]
        public LocalizedText GlobalMissionBonusDescription;
        [Json("gu")]
        public string GlobalMissionBonusIconUrl;
        #endregion
        /// <summary>
        /// These three are nullable, so a quest that is not a daily quest leaves them null.
        /// </summary>
        [Json("dt")] public int? DailyQuestTypeId;
        [Json("dk")] public DailyQuestKind? DailyQuestKind;
        [Json("dr")] public DailyQuestRareness? DailyQuestRareness;

		[Json("hc"), CanBeNull] public QuestPlatformId? HideOnClient;

		[Json("ium"), CanBeNull] public string IconUrlMobile;

		[Json("bcp"), CanBeNull] public Scale<long, double> TournamentPointsToBonusCoeff;

		[Json("apc"), CanBeNull] public System.Collections.Generic.List<AllianceCoeffScale> TournamentAlliancePointsToBonusCoeff;

		[Json("ubs"), CanBeNull] public System.Collections.Generic.List<BonusScale> TournamentUserPointsBonuses;

		[Json("lrb"), CanBeNull] public System.Collections.Generic.List<BonusScale> TournamentUserRatingToBonuses;

		[Json("grb"), CanBeNull] public System.Collections.Generic.List<TournamentUserGroup> TournamentGroupRatingBonuses;

		[Json("slb"), CanBeNull] public BonusScale TournamentSuperleagueBonuses;

		[Json("abs"), CanBeNull] public System.Collections.Generic.List<BonusScale> TournamentAlliancePointsBonuses;

		[Json("arb"), CanBeNull] public System.Collections.Generic.List<BonusScale> TournamentAllianceRatingBonuses;

		/// <summary>
		/// TournamentForAlliances, UserRequiredPoints and TournamentColorIndex are value types.
		/// They can never hold null and default to false or 0 when nothing sets them.
		/// </summary>
		[Json("at"), CanBeNull] public bool TournamentForAlliances;

		[Json("up"), CanBeNull] public int UserRequiredPoints;

		[Json("sw"), CanBeNull]
		public System.Collections.Generic.List<TournamentStatisticsItem> StatisticsWeights;

		/// <summary>
		/// Set on a discount event quest: what it discounts and by how much.
		/// </summary>
		// Key chosen in the style of the sibling keys; no copy shows it.
		[Json("sdd"), CanBeNull] public GlobalEventStaticDiscountData GlobalEventStaticDiscountData;

		[Json("al"), CanBeNull] public int[] TournamentAlliancesPerLeague;

		[Json("ti"), CanBeNull] public int TournamentColorIndex;

		[Json("tc"), CanBeNull] public TournamentComplexity TournamentComplexity;

		[Json("tl"), CanBeNull] public TournamentLength TournamentLength;
    }
}
