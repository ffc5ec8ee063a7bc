/*
 * Holds a user's cumulative statistics under short Json keys: counters, deposit and payment
 * records, achievements, bonuses, free-gift state and the gold journal. Update overwrites this
 * instance from another one, merges three lists through UpdatableUtils with key predicates, and
 * finally calls ProcessSocialAchievements. CalcHash folds most of the fields into one int with a
 * multiply-by-397-and-xor chain. Some fields are left out of both methods, so changes to them are
 * invisible to Update and CalcHash.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Gameplay.Achievements;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Locations;
using Assets.Model.Gameplay.Misc.FreeGifts;
using Assets.Model.Gameplay.Users.Data;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Stats
{
	public class UserStatsData : IUpdatable<UserStatsData>
	{
		[Json("iu")]
		public int InvitedUsers;
		[Json("ib")]
		public int InviterBonuses;
		[Json("di")]
		public int LastDepositId;

		[Json("p")]
		public List<Deposit> Deposits;
		[Json("y")]
		public List<ThirdPartyPayment> ThirdPartyPayments;
        [Json("h")]
        public List<SpecialOffer> SpecialOffersBought;
        [Json("a")]
        public List<Achievement> Achievements;
        [Json("aa")]
        public List<AllianceAchievementForUser> AllianceAchievements;

        [Json("b")]
        public List<Bonus> Bonuses;

		[Json("r")]
		public Resources MinedResources;
		[Json("t")]
		public Resources TreasuresCollected;
		[Json("rt")]
		public int ReachedTop10;
		[Json("wr")]
		public int WonRating;
		[Json("l")]
		public int LiberatedOtherSectors;
		[Json("rs")]
		public long ReinforcementTroopsSent;
        [Json("cs")]
        public long CaravansSent;


		[Json("f")]
		public int FunctionalBuildingsFinished;
		[Json("fu")]
		public int FunctionalBuildingsUpgraded;
		[Json("d")]
		public int DecorBuildingsFinished;
		[Json("db")]
		public int DefensiveBuildingsFinished;
		[Json("tl")]
		public int TechnologiesLearned;
		[Json("tu")]
		public int TechnologiesUpgraded;

		/// <summary>
		/// Starts at -1, not 0, until Update copies a value in; that -1 also goes into CalcHash.
		/// </summary>
		[Json("cm")]
        public int ClanMembers = -1;

		[Json("ti")]
		public long InfantryTroopsBuilt;
		[Json("ta")]
		public long ArmouredTroopsBuilt;
		[Json("tr")]
		public long ArtilleryTroopsBuilt;
		[Json("tv")]
		public long AerospaceTroopsBuilt;

		[Json("at")]
		public long AttackingTroopsBuilt;
		[Json("dt")]
		public long DefensiveTroopsBuilt;
		[Json("it")]
		public long ReconTroopsBuilt;

		[Json("i")]
		public long SuccessfulIntelligenceCount;
		[Json("fi")]
		public long FriendsInvitedCount;
		[Json("c")]
		public long OwnOffersAccepted;
		[Json("cc")]
		public long CyborgsCreated;

		[Json("dc")]
		public long DailyQuestCompleted;
        [Json("ac")]
        public long AllianceDailyQuestComoleted;
        [Json("ec")]
        public long VipDailyQuestCompleted;

		/// <summary>
		/// InvitationSent, RegisteredFriends and FriendsReached15 are neither copied by Update nor
		/// included in CalcHash.
		/// </summary>
		[Json("si")]
		public long InvitationSent;
		[Json("rf")]
		public long RegisteredFriends;
		[Json("fr")]
		public long FriendsReached15;

        /// <summary>
        /// Copied by Update but not included in CalcHash.
        /// </summary>
        [Json("j")]
        public long SuccessfulAttackCount;

        /// <summary>
        /// Neither transaction list is copied by Update or included in CalcHash.
        /// </summary>
        [Json("o")]
        public List<PaymentTransaction> OpenTransactions;
        [Json("ct")]
        public List<PaymentTransaction> ClosedTransactions;

        [Json("ra")]
        public bool RecountedAchievements;

        [Json("lb")]
        public DateTime? LastBattleDate;

        [Json("kb")]
        public bool FilledUserInfo;

		/// <summary>
		/// AcceptFreeGiftsCmd and SendFreeGiftsCmd change this object in place, while
		/// InitializeGiftsCmd and Update replace it as a whole.
		/// </summary>
		[Json("fg")]
		public FreeGiftsInfo FreeGifts;

        [Json("gj")]
        public GoldMoneyJournal GoldMoneyJournal;

		[Json("lp")]
		public String LastPaymentMethod;

		[Json("dp")]
		public double PurchasesDefencePower;
		[Json("op")]
		public double PurchasesOffencePower;

        /// <summary>
        /// Copies scalar fields and takes reference fields from other, merges three lists through
        /// UpdatableUtils, and calls ProcessSocialAchievements only after every field is set.
        /// </summary>
        public void Update(UserEditContext user, UserStatsData other)
        {
            InvitedUsers = other.InvitedUsers;
            InviterBonuses = other.InviterBonuses;
            LastDepositId = other.LastDepositId;
            // Lists and objects are assigned by reference, so afterwards this instance and other
            // share the same Deposits, ThirdPartyPayments, FreeGifts, GoldMoneyJournal and
            // resource objects.
            Deposits = other.Deposits;
            ThirdPartyPayments = other.ThirdPartyPayments;

            MinedResources = other.MinedResources;
            TreasuresCollected = other.TreasuresCollected;
            ReachedTop10 = other.ReachedTop10;
            WonRating = other.WonRating;
            LiberatedOtherSectors = other.LiberatedOtherSectors;
            ReinforcementTroopsSent = other.ReinforcementTroopsSent;
            CaravansSent = other.CaravansSent;

            FunctionalBuildingsFinished = other.FunctionalBuildingsFinished;
            FunctionalBuildingsUpgraded = other.FunctionalBuildingsUpgraded;
            DecorBuildingsFinished = other.DecorBuildingsFinished;
            DefensiveBuildingsFinished = other.DefensiveBuildingsFinished;
            TechnologiesLearned = other.TechnologiesLearned;
            TechnologiesUpgraded = other.TechnologiesUpgraded;

            InfantryTroopsBuilt = other.InfantryTroopsBuilt;
            ArmouredTroopsBuilt = other.ArmouredTroopsBuilt;
            ArtilleryTroopsBuilt = other.ArtilleryTroopsBuilt;
            AerospaceTroopsBuilt = other.AerospaceTroopsBuilt;
            AttackingTroopsBuilt = other.AttackingTroopsBuilt;
            DefensiveTroopsBuilt = other.DefensiveTroopsBuilt;
            ReconTroopsBuilt = other.ReconTroopsBuilt;

            SuccessfulIntelligenceCount = other.SuccessfulIntelligenceCount;
            FriendsInvitedCount = other.FriendsInvitedCount;
            OwnOffersAccepted = other.OwnOffersAccepted;
            CyborgsCreated = other.CyborgsCreated;
            DailyQuestCompleted = other.DailyQuestCompleted;
            AllianceDailyQuestComoleted = other.AllianceDailyQuestComoleted;
            VipDailyQuestCompleted = other.VipDailyQuestCompleted;
            SuccessfulAttackCount = other.SuccessfulAttackCount;

            RecountedAchievements = other.RecountedAchievements;
            ClanMembers = other.ClanMembers;

            LastBattleDate = other.LastBattleDate;
            FilledUserInfo = other.FilledUserInfo;
            FreeGifts = other.FreeGifts;
            GoldMoneyJournal = other.GoldMoneyJournal;

            LastPaymentMethod = other.LastPaymentMethod;

            PurchasesDefencePower = other.PurchasesDefencePower;
            PurchasesOffencePower = other.PurchasesOffencePower;

            // These three lists go through UpdatableUtils.Update with a match predicate: special
            // offers pair by TypeId, while achievements and alliance achievements pair by TypeId
            // and Level together.
            UpdatableUtils.Update(user, ref this.SpecialOffersBought, other.SpecialOffersBought, (t, o) => t.TypeId == o.TypeId);
            UpdatableUtils.Update(user, ref this.Achievements, other.Achievements, (t, o) => t.TypeId == o.TypeId && t.Level == o.Level);
            UpdatableUtils.Update(user, ref this.AllianceAchievements, other.AllianceAchievements, (t, o) => t.TypeId == o.TypeId && t.Level == o.Level);
            // Bonuses, by contrast, are replaced by reference with no matching.
            this.Bonuses = other.Bonuses;

            // Runs through user.Stats after every field above has been set.
            user.Stats.ProcessSocialAchievements();
        }

        /// <summary>
        /// Folds fields one at a time as hash = hash * 397 ^ value, and int multiplication wraps on
        /// overflow in an unchecked context. For example, InvitedUsers 1 and InviterBonuses 2 give
        /// 1 * 397 ^ 2 = 399 after two steps. The order of terms matters, so reordering them
        /// changes the result.
        /// </summary>
        public int CalcHash()
        {
            int hash = InvitedUsers;
            hash = (hash * 397) ^ InviterBonuses;
            hash = (hash * 397) ^ LastDepositId;
            hash = (hash * 397) ^ ReachedTop10;
            hash = (hash * 397) ^ WonRating;
            hash = (hash * 397) ^ LiberatedOtherSectors;
            // long fields enter through GetHashCode, which folds their 64 bits into an int.
            hash = (hash * 397) ^ ReinforcementTroopsSent.GetHashCode();
            hash = (hash * 397) ^ FunctionalBuildingsFinished;
            hash = (hash * 397) ^ FunctionalBuildingsUpgraded;
            hash = (hash * 397) ^ DecorBuildingsFinished;
            hash = (hash * 397) ^ DefensiveBuildingsFinished;
            hash = (hash * 397) ^ TechnologiesLearned;
            hash = (hash * 397) ^ TechnologiesUpgraded;
            hash = (hash * 397) ^ ClanMembers;
            hash = (hash * 397) ^ InfantryTroopsBuilt.GetHashCode();
            hash = (hash * 397) ^ ArmouredTroopsBuilt.GetHashCode();
            hash = (hash * 397) ^ ArtilleryTroopsBuilt.GetHashCode();
            hash = (hash * 397) ^ AerospaceTroopsBuilt.GetHashCode();
            hash = (hash * 397) ^ AttackingTroopsBuilt.GetHashCode();
            hash = (hash * 397) ^ DefensiveTroopsBuilt.GetHashCode();
            hash = (hash * 397) ^ ReconTroopsBuilt.GetHashCode();
            hash = (hash * 397) ^ SuccessfulIntelligenceCount.GetHashCode();
            hash = (hash * 397) ^ FriendsInvitedCount.GetHashCode();
            hash = (hash * 397) ^ OwnOffersAccepted.GetHashCode();
            hash = (hash * 397) ^ CyborgsCreated.GetHashCode();
            hash = (hash * 397) ^ RecountedAchievements.GetHashCode();
            // A null LastBattleDate adds 0, because Nullable<T>.GetHashCode returns 0 when there
            // is no value.
            hash = (hash * 397) ^ LastBattleDate.GetHashCode();
            hash = (hash * 397) ^ DailyQuestCompleted.GetHashCode();
            hash = (hash * 397) ^ AllianceDailyQuestComoleted.GetHashCode();
            hash = (hash * 397) ^ VipDailyQuestCompleted.GetHashCode();
            hash = (hash * 397) ^ CaravansSent.GetHashCode();
            hash = (hash * 397) ^ FilledUserInfo.GetHashCode();
            hash = (hash * 397) ^ PurchasesDefencePower.GetHashCode();
            hash = (hash * 397) ^ PurchasesOffencePower.GetHashCode();
            // Null members add 0. List<T> and GoldMoneyJournal do not override GetHashCode, so
            // Deposits, ThirdPartyPayments and GoldMoneyJournal add a per-instance hash: replacing
            // the object changes the result, but editing its contents does not.
            hash = (hash * 397) ^ (Deposits != null ? Deposits.GetHashCode() : 0);
            hash = (hash * 397) ^ (ThirdPartyPayments != null ? ThirdPartyPayments.GetHashCode() : 0);
            hash = (hash * 397) ^ (FreeGifts != null ? FreeGifts.GetHashCode() : 0);
            hash = (hash * 397) ^ (GoldMoneyJournal != null ? GoldMoneyJournal.GetHashCode() : 0);
            hash = (hash * 397) ^ (LastPaymentMethod != null ? LastPaymentMethod.GetHashCode() : 0);
            hash = (hash * 397) ^ (MinedResources != null ? MinedResources.GetHashCode() : 0);
            hash = (hash * 397) ^ (TreasuresCollected != null ? TreasuresCollected.GetHashCode() : 0);
            // These lists are hashed element by element through UpdatableUtils.CalcHash, with each
            // element's own CalcHash for the first three.
            hash = (hash * 397) ^ (SpecialOffersBought != null ? UpdatableUtils.CalcHash(SpecialOffersBought, o => o.CalcHash()) : 0);
            hash = (hash * 397) ^ (Achievements != null ? UpdatableUtils.CalcHash(Achievements, o => o.CalcHash()) : 0);
            hash = (hash * 397) ^ (AllianceAchievements != null ? UpdatableUtils.CalcHash(AllianceAchievements, o => o.CalcHash()) : 0);
            hash = (hash * 397) ^ (Bonuses != null ? UpdatableUtils.CalcHash(Bonuses) : 0);
            return hash;
        }
    }
}
