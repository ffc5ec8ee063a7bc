namespace Assets.Model.Common.Settings
{
    /// <summary>
    /// Each flag is set from a sign-in parameter by FeatureSettings.
    /// </summary>
    public class BlackMarketSettings
    {
        public bool SellNearestNeededDrawings;
        public bool SellBlackCrystals;
    }
}
