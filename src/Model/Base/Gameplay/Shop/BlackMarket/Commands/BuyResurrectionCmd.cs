/*
 * Defines two resurrection commands built on ResurrectionCmd. Each subclass only tells the base
 * which loss lists to read and write. BuyResurrectionCmd is the paid variant: it prices the troops
 * in Validate and charges that price in PreEdit before the base edit. Its Edit refunds the
 * difference when the server's price differs, and its Undo refunds the full price.
 * BuyFreeResurrectionCmd overrides no price steps, so it charges nothing, and it works on the
 * free-loss lists instead of the paid ones.
 */
using System.Collections.Generic;
using Assets.Model.Common.Errors;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Troops;

namespace Assets.Model.Base.Gameplay.Shop.BlackMarket.Commands
{
    public class BuyResurrectionCmd : ResurrectionCmd
    {
        private Resources _price;

        public BuyResurrectionCmd(Troops.Troops troops)
            : base("BuyResurrection", troops)
        {
        }

        protected override void Validate(UserReadContext user, Input input)
        {
            _price = user.Shop.GetResurrectionPrice(input.Troops);

            // The command fails before anything is charged if the user cannot cover the price.
            if (!user.Resources.IsEnough(_price))
                throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources,
                    "Not enough resources to resurrect troops");
        }

        protected override void PreEdit(UserEditContext user, Input input)
        {
            user.Resources.Substract(_price);
            // Charges the price first, then lets the base command make its own changes.
            base.PreEdit(user, input);
        }

        protected override void Edit(UserEditContext user, Input input, Output output)
        {
            // Reconciles the locally charged price with the one the server returned. If 100 gold
            // was taken and output.Price says 80, _price.Substract(output.Price) gives 20, which
            // is added back.
            if (_price.NotEquals(output.Price))
                user.Resources.Add(_price.Substract(output.Price));

            base.Edit(user, input, output);
        }

        protected override bool Undo(UserEditContext user, Input input)
        {
            // Returns the full price charged in PreEdit, then passes on whatever the base Undo
            // reports.
            user.Resources.Add(_price);
            return base.Undo(user, input);
        }

        /// <summary>
        /// The paid variant uses Losses and RawLosses, while the free variant uses FreeLosses and
        /// RawFreeLosses.
        /// </summary>
        protected override List<TroopsLosses> GetLosses(UserReadContext user)
        {
            return user.Troops.Losses;
        }

        protected override List<TroopsLosses> GetRawLosses(UserReadContext user)
        {
            return user.Troops.RawLosses;
        }

        protected override void SetRawLosses(UserEditContext user, List<TroopsLosses> losses)
        {
            user.Troops.RawLosses = losses;
        }
    }

    /// <summary>
    /// Without Validate, PreEdit, Edit or Undo overrides, this variant checks and charges no
    /// resources; only the loss lists differ.
    /// </summary>
    public class BuyFreeResurrectionCmd : ResurrectionCmd
    {
        public BuyFreeResurrectionCmd(Troops.Troops troops)
            : base("BuyFreeResurrection", troops)
        {
        }

        protected override List<TroopsLosses> GetLosses(UserReadContext user)
        {
            return user.Troops.FreeLosses;
        }

        protected override List<TroopsLosses> GetRawLosses(UserReadContext user)
        {
            return user.Troops.RawFreeLosses;
        }

        protected override void SetRawLosses(UserEditContext user, List<TroopsLosses> losses)
        {
            user.Troops.RawFreeLosses = losses;
        }
    }
}
