using Assets.Model.Gameplay.Shop.BlackMarket.Data;

namespace Assets.Model.Base.Common.Values
{
    /// <summary>
    /// Type ids of constructions named in code; the gem workshop is type 151 (as in ActivateGemCmd).
    /// </summary>
    public enum ConstructionsOld
    {
        GemWorkshop = 151
    }

    public static class GemWorkshop
    {
        /// <summary>
        /// The gem chests of the black market: ids 400 to 411 (BlackMarketItemId).
        /// </summary>
        public enum GemChestsIds
        {
            ChestOfGems = (int)BlackMarketItemId.Gem2ChestsLvl1,
            ChestOfAncientGems = (int)BlackMarketItemId.Gem2ChestsLvl3To5Bonus
        }
    }
}
