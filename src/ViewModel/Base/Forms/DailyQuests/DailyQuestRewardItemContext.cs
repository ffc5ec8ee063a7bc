/*
 * Holds the display values of one daily quest reward: its kind as an integer index, a quantity
 * text and an item count. Set formats the quantity by reward kind and returns this, so it can be
 * chained on creation.
 */
using System;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Model.Base.Common.Misc;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;

namespace Assets.ViewModel.Base.Forms.DailyQuests
{
    public class DailyQuestRewardItemContext : SimpleContext
    {
        /// <summary>
        /// RewardIndex stores the integer cast of these members. Reordering or inserting members
        /// changes the index the view receives.
        /// </summary>
        public enum RewardType
        {
            Uranium,
            Titanite,
            Money,
            GoldMoney,
            BlackCrystals,
            Experience,
            VipActivator,
            GemChest,
            GemSlotKey,
        }

        public readonly IntProperty RewardIndex = new IntProperty();
        public readonly StringProperty Quantity = new StringProperty();
        public readonly IntProperty ItemCount = new IntProperty();

        public DailyQuestRewardItemContext Set(RewardType rewardType, double quantity, int count = 1, ChestData data = null)
        {
            RewardIndex.Set((int)rewardType);
            switch (rewardType)
            {
                case RewardType.VipActivator:
                    // The quantity is read as seconds, e.g. 3600 becomes a one-hour duration in
                    // full date format. Only this case uses the count argument.
                    Quantity.Set(DateFormatHelper.GetDateTimeString(TimeSpan.FromSeconds(quantity), DateFormatModes.Full));
                    ItemCount.Set(count);
                    break;
                case RewardType.GemChest:
                    Quantity.Set(quantity);
                    // Chest and key rewards set ItemCount to -1.
                    ItemCount.Set(-1);
                    break;
                case RewardType.GemSlotKey:
                    Quantity.Set(quantity);
                    ItemCount.Set(-1);
                    break;
                // Other kinds leave ItemCount at its earlier value and ignore the count argument.
                default:
                    Quantity.Set(quantity);
                    break;
            }
            return this;
        }
    }
}
