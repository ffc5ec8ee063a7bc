namespace Assets.Model.Common.Settings
{
    /// <summary>
    /// Each flag is set from a sign-in parameter by FeatureSettings.
    /// </summary>
    public class BlackMarketSettings
    {
        public bool SellNearestNeededDrawings;
        public bool SellBlackCrystals;

        /// <summary>
        /// Experience sold for crystals: at most this many points at once, not at or past this
        /// level (0: no limit), at this price a point and never below the minimum price.
        /// </summary>
        public int SaleableExperienceMaxCount;
        public int SaleableExperienceMaxLevel;
        public double SaleableExperienceCrystalPrice;
        public double SaleableExperienceMinPrice;

        public bool SaleableExperienceEnabled;
        public bool EffectAttackPowerBonusEnabled;
        public bool EffectDefensePowerBonusEnabled;

        /// <summary>
        /// How many times a day the daily quests can be reset with a black market item.
        /// </summary>
        public int UsedBlackMarketItemResetDailyLimit;
    }
}
