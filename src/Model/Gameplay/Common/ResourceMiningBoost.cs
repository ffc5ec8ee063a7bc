/*
 * Holds one active mining boost read from JSON: its type, percentage, end time and an optional
 * black market item id.
 */
namespace Assets.Model.Gameplay.Common
{
    using System;

    using Assets.Serialization;

    public class ResourceMiningBoost
    {
        [Json("t")]
        public BoostTypeId TypeId;

        [Json("p")]
        public int BoostPercentage;

        [Json("d")]
        public DateTime Until;

        [Json("bi")]
        public int? BlackMarketItemId;

        /// <summary>
        /// Time left until Until by the server clock; it turns negative after expiry, so a boost
        /// ending at 10:00 read at 10:05 gives minus five minutes.
        /// </summary>
        public TimeSpan LeftTime
        {
            get
            {
                return this.Until - AppModel.ServerTime.UtcNow;
            }
        }
    }
}
