/*
 * One promotion offered to the user: its pack, when it was given, until when it is valid, an
 * optional custom prize and its state. The client treats it as ending AdditionalPaymentMinutes
 * (from settings) before ValidTill; that deadline is computed lazily into _validTillOnClient on
 * first read and recomputed on every Update. IsActive needs state Init or IsRead and that client
 * deadline still ahead of server time.
 */
using System;
using Assets.Serialization;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Network.GameServer;
using Assets.Model.Gameplay.Users.Data;
using Assets.Model.Gameplay;

namespace Assets.Model.Base.Gameplay.Triggers.Data
{
    public class UserTriggerPromotion : IUpdatable<UserTriggerPromotion>
    {
        [Json("i")]
        public long PromotionId;
        [Json("t")]
        public int TriggerPackId;
        [Json("g")]
        public DateTime GivenTime;
        [Json("v")]
        public DateTime ValidTill;
        [Json("p")]
        public UserPrize CustomPrize;
        [Json("s")]
        public TriggerPromotionStateId State;
        /// <summary>
        /// Null until the first read of ValidTillOnClient or the first Update; a settings change
        /// after that is not seen until the next Update.
        /// </summary>
        private DateTime? _validTillOnClient;

        [JsonSkip]
        public DateTime ValidTillOnClient
        {
            get
            {
                // Example: ValidTill 12:00 with AdditionalPaymentMinutes 10 gives 11:50, and that
                // value is kept for later reads.
                return _validTillOnClient ?? (_validTillOnClient = ValidTill - TimeSpan.FromMinutes(AppModel.Settings.Features.AggressivePacks.AdditionalPaymentMinutes)).Value;
            }
        }

        public bool IsActive { get { return (State == TriggerPromotionStateId.Init || State == TriggerPromotionStateId.IsRead) && ValidTillOnClient > AppModel.ServerTime.UtcNow; } }



        public void Update(UserEditContext user, UserTriggerPromotion other)
        {
            PromotionId = other.PromotionId;
            TriggerPackId = other.TriggerPackId;
            GivenTime = other.GivenTime;
            CustomPrize = other.CustomPrize;
            State = other.State;
            ValidTill = other.ValidTill;

            int addPaymentMinutes = AppModel.Settings.Features.AggressivePacks.AdditionalPaymentMinutes;
            // Recomputed here so the cached deadline follows the new ValidTill rather than the one
            // it was first derived from.
            _validTillOnClient = ValidTill - TimeSpan.FromMinutes(addPaymentMinutes);
        }

        /// <summary>
        /// The cached client deadline is left out of the hash; it is derived from ValidTill and
        /// settings.
        /// </summary>
        public int CalcHash()
        {
            var hash = PromotionId.GetHashCode();
            hash = unchecked(hash * 397 ^ TriggerPackId.GetHashCode());
            hash = unchecked(hash * 397 ^ GivenTime.GetHashCode());
            hash = unchecked(hash * 397 ^ ValidTill.GetHashCode());
            hash = unchecked(hash * 397 ^ State.GetHashCode());
            // CustomPrize may be null, which contributes 0.
            hash = unchecked(hash * 397 ^ (this.CustomPrize == null ? 0 : this.CustomPrize.GetHashCode()));
            return hash;
        }
    }
}
