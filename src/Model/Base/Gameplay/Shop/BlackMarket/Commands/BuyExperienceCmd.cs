/*
 * Sells experience on the black market. The constructor reads the user's current level and sends
 * the next level as the command input. Validate works out how much experience to grant and what it
 * costs, then rejects users past the configured level cap. PreEdit charges the price and adds the
 * points, and Undo reverses both. PreEdit and Undo use only the _experience and _price fields that
 * Validate fills, so Validate must run first.
 */
using Assets.Model.Common.Errors;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Network.GameServer;
using Assets.Serialization;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay;

namespace Assets.Model.Base.Gameplay.Shop.BlackMarket.Commands
{
    public class BuyExperienceCmd : UserEditCmd<int, BuyExperienceCmd.Output>
    {
        private Resources _price;
        private long _experience;

        public BuyExperienceCmd()
        {
            using (var u = AppModel.ReadUser())
                Init("BlackMarket.BuyExperience", u.Experience.Level + 1);
        }

        protected override void Validate(UserReadContext user, int nextLevel)
        {
            var s = AppModel.Settings.Features.BlackMarket;

            // calculate experience
            _experience = user.Experience.GetNeededExperience();
            // The grant is capped. If GetNeededExperience returns 5000 and
            // SaleableExperienceMaxCount is 3000, only 3000 points are sold.
            var isAmountReduced = (_experience > s.SaleableExperienceMaxCount);
            if (isAmountReduced)
                _experience = s.SaleableExperienceMaxCount;

            // calculate price
            _price = user.Shop.GetExperiencePrice();

            // check it's allowed by level
            if (s.SaleableExperienceMaxLevel > 0
                && s.SaleableExperienceMaxLevel <= user.Experience.Level)
            {
                // A SaleableExperienceMaxLevel of zero or less turns this check off. With a limit
                // of 30, a user at level 30 or higher is rejected.
                throw new ClientLogicException(ErrorCode.BlackMarket_SaleableExperienceMaxLevelReached,
                    "Saleable experience max level reached");
            }
        }

        protected override void PreEdit(UserEditContext user, int input)
        {
            user.Resources.Substract(_price);
            user.Experience.AddPoints(_experience);
        }
        
        /// <summary>
        /// Gives back exactly what PreEdit applied, so the fields must still hold the values
        /// Validate set.
        /// </summary>
        protected override void Undo(UserEditContext user, int input)
        {
            user.Resources.Add(_price);
            user.Experience.RemovePoints(_experience);
            return;
        }

        /// <summary>
        /// Reply fields read from the JSON keys Item1 and Item2.
        /// </summary>
        public class Output
        {
            [JsonAttribute("Item1")]
            public double GoldMoney;

            [JsonAttribute("Item2")]
            public long Experience;
        }
    }
}
