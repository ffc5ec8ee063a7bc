/*
 * Holds account-wide bookkeeping for one user: registration and sign-in times, purchase records,
 * session history, message counters, presentation timestamps and flags, each under a short JSON
 * key. As an INormalizable it asks for a normalization event at each midnight crossed. As an
 * IUpdatable it takes every field from a newer copy in Update and folds them all into CalcHash.
 * Update queues no events of its own.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Gameplay.Normalization;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Users.Data
{
    public class UserCommonData : INormalizable, IUpdatable<UserCommonData>
    {
        [Json("r")]
        public DateTime RegistrationTime;

        [Json("z")]
        public UserRegType RegType;

        [Json("v")]
        public DateTime LastSignInTime;

        [Json("v2")]
        public DateTime? LastSignInTimePrev;

        [Json("ip")]
        public string LastSignInIp;

        [Json("e")]
        public DateTime LastActivityTime;

        [Json("u")]
        public DateTime? LastLevelUpTime;

        [Json("i")]
        public string InviterSocialId;

        [Json("gb")]
        public int? RecievedEntryBonuses;

        [Json("l")]
        public int LoyaltyProgramDaysLeft;

        [Json("t")] 
        public List<int> BoughtTroopKitIds;

        [Json("k")]
        public DateTime? ResourcesKitBuyDate;

        [Json("y")]
        public List<int> BoughtResourceKitIds;

        /// <summary>
        /// Список предложений, которые доступны игроку для покупки
        /// </summary>
        [Json("o")]
        public List<SpecialOffer> SpecialOffers;

        [Json("d")]
        public long PlayedDays;

        [Json("g")]
        public long TotalInGameTimeMs;

        [Json("s")]
        public List<UserSessionInfo> LastUserSessions;

        [Json("m")]
        public int SentMineMessages;

        [Json("c")]
        public int SentCyborgMessages;

        [Json("a")]
        public int SentArtifactMessages;

        [Json("q")]
        public int SentInstructions;

        [Json("f")]
        public int SentFbPreliminaryAllianceInstructionMessages;
        
        [Json("rc")]
        public bool ResetDeviceCache;

        [Json("ll")]
        public long LastLogicSessionId;

        [Json("nf")]
        public DateTime? NppFirstPresentationTime;

        [Json("np")]
        public DateTime? NppLastPresentationTime;

        [Json("nn")]
        public DateTime? NppNextPresentationTime;

        [Json("vp")]
        public bool IsVip;

        [Json("bc")]
        public long? BanCurseId;

        #region INormalizable Members

        /// <summary>
        /// Yields at most one event, for the first midnight after the last normalization, and only
        /// once the target time has reached it.
        /// </summary>
        public INEvent GetNextEvent(UserEditContext user, DateTime time)
        {
            // Date drops the time of day after one day is added. For example, with normalization
            // at day 5, 14:00, next is day 6, 00:00. Asked for day 6, 09:00, it returns an event
            // at that midnight. Asked for day 5, 23:00, it returns null.
            DateTime next = user.Normalization.Time.AddDays(1).Date;
            // The event is returned only when that midnight lies after the last normalization time
            // (exclusive) and no later than time (inclusive); otherwise null means this section
            // has nothing pending.
            return (user.Normalization.Time < next && next <= time) ? new NEvent(next) : null; 
        }

        #endregion

        #region IUpdatable<UserCommonData> Members

        /// <summary>
        /// Replaces every field with the other copy's value. The four lists are assigned by
        /// reference, so both objects share the same list instances afterwards and a change made
        /// through one shows in the other. Nothing is merged and no event is queued.
        /// </summary>
        public void Update(UserEditContext user, UserCommonData other)
        {
            RegistrationTime = other.RegistrationTime;
            RegType = other.RegType;
            LastSignInTime = other.LastSignInTime;
            LastSignInTimePrev = other.LastSignInTimePrev;
            LastSignInIp = other.LastSignInIp;
            LastActivityTime = other.LastActivityTime;
            LastLevelUpTime = other.LastLevelUpTime;
            InviterSocialId = other.InviterSocialId;
            RecievedEntryBonuses = other.RecievedEntryBonuses;
            LoyaltyProgramDaysLeft = other.LoyaltyProgramDaysLeft;
            BoughtTroopKitIds = other.BoughtTroopKitIds;
            ResourcesKitBuyDate = other.ResourcesKitBuyDate;
            BoughtResourceKitIds = other.BoughtResourceKitIds;
            PlayedDays = other.PlayedDays;
            TotalInGameTimeMs = other.TotalInGameTimeMs;
            SentMineMessages = other.SentMineMessages;
            SentCyborgMessages = other.SentCyborgMessages;
            SentArtifactMessages = other.SentArtifactMessages;
            SentInstructions = other.SentInstructions;
            SentFbPreliminaryAllianceInstructionMessages = other.SentFbPreliminaryAllianceInstructionMessages;
            ResetDeviceCache = other.ResetDeviceCache;
            LastLogicSessionId = other.LastLogicSessionId;
            NppFirstPresentationTime = other.NppFirstPresentationTime;
            NppLastPresentationTime = other.NppLastPresentationTime;
            NppNextPresentationTime = other.NppNextPresentationTime;
            IsVip = other.IsVip;
            BanCurseId = other.BanCurseId;
            SpecialOffers = other.SpecialOffers;
            LastUserSessions = other.LastUserSessions;
        }
        
        /// <summary>
        /// Mixes each field into the running value as hash*397 ^ next in a fixed order: scalar
        /// fields first, then the four lists through UpdatableUtils.CalcHash. Empty nullable fields
        /// hash to 0 by Nullable&lt;T&gt; rules, and null strings and lists add 0, so missing data
        /// does not throw here.
        /// </summary>
        public int CalcHash()
        {
            int hash = RegistrationTime.GetHashCode();
            // The enum contributes its underlying number.
            hash = hash*397 ^ (int) RegType;
            hash = hash*397 ^ LastSignInTime.GetHashCode();
            hash = hash*397 ^ LastSignInTimePrev.GetHashCode();
            hash = hash*397 ^ (LastSignInIp != null ? LastSignInIp.GetHashCode() : 0);
            hash = hash*397 ^ LastActivityTime.GetHashCode();
            hash = hash*397 ^ LastLevelUpTime.GetHashCode();
            hash = hash*397 ^ (InviterSocialId != null ? InviterSocialId.GetHashCode() : 0);
            hash = hash*397 ^ RecievedEntryBonuses.GetHashCode();
            hash = hash * 397 ^ LoyaltyProgramDaysLeft;
            hash = hash * 397 ^ ResourcesKitBuyDate.GetHashCode();
            hash = hash * 397 ^ PlayedDays.GetHashCode();
            hash = hash * 397 ^ TotalInGameTimeMs.GetHashCode();
            hash = hash * 397 ^ SentMineMessages;
            hash = hash * 397 ^ SentCyborgMessages;
            hash = hash * 397 ^ SentArtifactMessages;
            hash = hash * 397 ^ SentInstructions;
            hash = hash * 397 ^ SentFbPreliminaryAllianceInstructionMessages;
            hash = hash * 397 ^ ResetDeviceCache.GetHashCode();
            hash = hash * 397 ^ LastLogicSessionId.GetHashCode();
            hash = hash * 397 ^ NppFirstPresentationTime.GetHashCode();
            hash = hash * 397 ^ NppLastPresentationTime.GetHashCode();
            hash = hash * 397 ^ NppNextPresentationTime.GetHashCode();
            hash = hash * 397 ^ IsVip.GetHashCode();
            hash = hash * 397 ^ BanCurseId.GetHashCode();
            // Each step multiplies everything before it, so reordering these lines changes the
            // resulting value.
            hash = hash * 397 ^ (BoughtResourceKitIds != null ? UpdatableUtils.CalcHash(BoughtResourceKitIds) : 0);
            hash = hash * 397 ^ (LastUserSessions != null ? UpdatableUtils.CalcHash(LastUserSessions) : 0);
            hash = hash * 397 ^ (SpecialOffers != null ? UpdatableUtils.CalcHash(SpecialOffers) : 0);
            hash = hash * 397 ^ (BoughtTroopKitIds != null ? UpdatableUtils.CalcHash(BoughtTroopKitIds) : 0);           
            return hash;
        }
        #endregion
    }
}
