using System;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;

namespace Assets.Model.Gameplay.Shop.BlackMarket
{
    /// <summary>
    /// Records what an item activation changed so UndoActivate can reverse it.
    /// </summary>
    public class ItemActivationState
    {
        public ItemActivationState(BlackMarketItem item)
        {
            Item = item;
        }

        public BlackMarketItem Item { get; private set; }


        /// <summary>
        /// Means whether the vip state activated in a result of vip activator application
        /// </summary>
        public bool VipStateActivated { get; set; }

        /// <summary>
        /// Robbery counter state from before VIP activation, kept for undo.
        /// </summary>
        public int PrevRobberyCount { get; set; }

        public DateTime PrevLastDateVipRobCounterAdded { get; set; }

        /// <summary>
        /// Whether the construction points of the item were added, kept for undo.
        /// </summary>
        public bool ConstructionPointsAdded { get; set; }
    }
}
