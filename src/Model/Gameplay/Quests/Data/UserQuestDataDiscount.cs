/*
 * Holds per-user discount state: how many discounts are left for each prototype id, and the id of
 * the last global event discount.
 */
using System.Collections.Generic;
using Assets.Model.Gameplay.Misc.GlobalEvents;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Quests.Data
{
    public class UserQuestDataDiscount
    {
        [Json("d")]
        public Dictionary<int, int> DiscountsLeftByPrototypeId;

        [Json("l")]
        public GlobalEventDiscountId LastDiscountId;
    }
}
