/*
 * Holds one reward entry as an enum-based index and a quantity, filled by
 * DailyQuestItemContext.SetReward.
 */
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Forms.DailyQuests
{
    public class DailyQuestRewardItemContext : SimpleContext
    {
        public readonly IntProperty RewardIndex = new IntProperty();
        public readonly StringProperty Quantity = new StringProperty();

        public enum RewardType
        {
            Uranium,
            Titanite,
            Money,
            GoldMoney,
            BlackCrystals,
            Experience,
        }

        /// <summary>
        /// Returns itself so creation and filling fit in one expression; RewardIndex is the enum's
        /// position, e.g. Experience gives 5.
        /// </summary>
        public DailyQuestRewardItemContext Set(RewardType rewardType, double quantity)
        {
            RewardIndex.Set((int)rewardType);
            Quantity.Set(quantity);
            return this;
        }
    }
}
