/*
 * Buys skill points with black crystals. The total price is fixed when the command is built.
 * Validate checks that the user can pay, PreEdit takes the price and adds the points, and Undo
 * returns both, while Edit only notifies.
 */
using Assets.Model.Gameplay.Common;
using Assets.Model.Network.GameServer;
using Assets.Model.Gameplay.Static;
using Assets.Model.Common.Errors;
using Assets.Model.Common.Analytics;

namespace Assets.Model.Gameplay.Shop.BlackMarket.Commands
{
    public class BuySkillPointsCmd : UserEditCmd<int, Void>
    {
        private readonly Resources _price;

        public BuySkillPointsCmd(int count = 1)
        {
            // The total is the unit price times count. For example, a unit price of 50 and a count
            // of 3 give 150 black crystals. The price is read from StaticData here, at
            // construction, not when the command runs.
            _price = Resources.FromBlackCrystals(StaticData.Current.BlackMarketData.SkillPointBlackCrystalPrice * count);
            EventCategory = EventCategory.Shop;
            // count is also the command input, so PreEdit and Undo add and remove exactly the
            // number that was priced here.
            Init("BlackMarket.BuySkillPoints", count);
        }

        protected override void Validate(UserReadContext user, int count)
        {
            if (!user.Resources.IsEnough(_price))
                throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enough resources to buy offer");
        }

        protected override void PreEdit(UserEditContext user, int count)
        {
            user.Resources.Substract(_price);
            user.Skills.Points += count;
        }

        protected override void Edit(UserEditContext user, int input, Void output)
        {
            Notify(user, input);
        }

        protected override void EditOnFullUserRefresh(UserEditContext user, int input, Void output)
        {
            Notify(user, input);
        }

        protected override void Undo(UserEditContext user, int count)
        {
            user.Resources.Add(_price);
            user.Skills.Points -= count;
        }

        private void Notify(UserEditContext user, int input)
        {
            user.Notifications.BlackMarketSkillPoinsBought(input);
        }
    }
}
