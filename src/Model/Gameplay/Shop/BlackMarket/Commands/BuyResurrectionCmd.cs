/*
 * Resurrects lost troops for a price, using the shared resurrection base command with the user's
 * paid loss lists (Losses, RawLosses). Validate computes the price for the requested troops and
 * checks that the user can pay. PreEdit charges before the base step, Edit settles the charge
 * against output's price before the base step, and Undo refunds before the base undo.
 */
using Assets.Model.Common.Errors;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Network.GameServer;

namespace Assets.Model.Gameplay.Shop.BlackMarket.Commands
{
    public class BuyResurrectionCmd : ResurrectionCmd
    {
        private Resources _price;

        public BuyResurrectionCmd(Troops.Troops troops) : base("BuyResurrection", troops)
        {
        }

        protected override void Validate(UserReadContext user, Input input)
        {
            _price = user.Shop.GetResurrectionPrice(input.Troops);
            if (!user.Resources.IsEnough(_price))
            {
                throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enough resources to resurrect troops");
            }
        }

        protected override void PreEdit(UserEditContext user, Input input)
        {
            user.Resources.Substract(_price);
            base.PreEdit(user, input);
        }

        protected override void Edit(UserEditContext user, Input input, Output output)
        {
            // When output's price differs, the gap is added back, e.g. 100 charged and 80 in
            // output gives 20 back.
            if (_price.NotEquals(output.Price))
                user.Resources.Add(_price.Substract(output.Price));
            base.Edit(user, input, output);
        }

        protected override void Undo(UserEditContext user, Input input)
        {
            user.Resources.Add(_price);
            base.Undo(user, input);
        }

        protected override System.Collections.Generic.List<TroopsLosses> GetLosses(UserReadContext user)
        {
            return user.Troops.Losses;
        }

        protected override System.Collections.Generic.List<TroopsLosses> GetRawLosses(UserReadContext user)
        {
            return user.Troops.RawLosses;
        }

        protected override void SetRawLosses(UserEditContext user, System.Collections.Generic.List<TroopsLosses> losses)
        {
            user.Troops.RawLosses = losses;
        }
    }
}
