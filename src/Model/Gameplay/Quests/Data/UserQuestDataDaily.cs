/*
 * Stores a user's daily-quest bookkeeping as serialized fields: first, last and last VIP refresh
 * times, a refresh count, whether the chest was given, how many activators are left to give and
 * when one was last given, plus the black-market reset count. Each field is tied to the short key
 * in its Json attribute.
 */
using System;

namespace Assets.Model.Gameplay.Quests.Data
{
    public class UserQuestDataDaily
    {
        [Assets.Serialization.Json("f")]
        public DateTime FirstRefreshTime;

        [Assets.Serialization.Json("r")]
        public DateTime LastRefreshTime;

        [Assets.Serialization.Json("v")]
        public DateTime LastVipRefreshTime;

        [Assets.Serialization.Json("n")]
        public int RefreshesNumber;

        [Assets.Serialization.Json("a")]
        public bool WasChestAlreadyGiven;

        [Assets.Serialization.Json("l")]
        public int ActivatorsToGiveLeft;

        [Assets.Serialization.Json("d")]
        public DateTime LastTimeActivatorGiven;

        /// <summary>
        /// How many daily resets bought in the black market were used.
        /// </summary>
        [Assets.Serialization.Json("br")]
        public int UsedBlackMarketItemResetDailyCount;
    }
}
