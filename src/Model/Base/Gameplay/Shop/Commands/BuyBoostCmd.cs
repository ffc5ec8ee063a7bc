/*
 * Shared base for boost purchases. Validate first calls the subclass FillInput to name the boosted
 * object. It then either prices the boost as an instant purchase or loads the chosen black market
 * item into Item. PreEdit pays with resources or with one market item and refreshes construction
 * acceleration, workers and buying state. Edit refunds any gap between the input and output
 * prices. Undo returns the payment and refreshes the same state.
 */
using Assets.Model.Common.Analytics;
using System;
using Assets.Model.Base.Common.Analytics;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Network.GameServer;
using Assets.Serialization;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay;

namespace Assets.Model.Base.Gameplay.Shop.Commands
{
    public abstract class BuyBoostCmd : UserEditCmd<BuyBoostCmd.Input,BuyBoostCmd.Output>
    {
        /// <summary>
        /// Set in Validate only when a black market item id is given; PreEdit, Undo and subclasses
        /// read it on that path only.
        /// </summary>
        protected BlackMarketItem Item;

        protected BuyBoostCmd(int? itemId)
        {
            EventCategory = EventCategory.Shop;
            // ResourceBoostPercentage starts at -1. A null item id selects payment with resources.
            Init("BuyBoost", new Input { ResourceBoostPercentage = -1, BlackMarketItemId = itemId });
        }

        protected abstract void FillInput(UserReadContext user, Input input);

        protected override void Validate(UserReadContext user, Input input)
        {
            // Must run before the price lookup, which needs TypeId and ObjectId.
            FillInput(user, input);

            if (input.BlackMarketItemId == null)
            {
                input.Price = user.Shop.GetInstantObjectPrice(input.TypeId, input.ObjectId);
            }
            else
            {
                Item = Assets.Model.Gameplay.Static.StaticData.Current.BlackMarketData.GetType(input.BlackMarketItemId.Value);
            }
        }

        protected override void PreEdit(UserEditContext user, Input input)
        {
            if (input.BlackMarketItemId == null)
            {
                // Payment comes before the refresh calls so they see the reduced resources or item
                // count.
                user.Resources.Substract(input.Price);
            }
            else
            {
                user.BlackMarket.RemoveItems(Item.Id, 1);
            }
            user.ConstructionData.UpdateAcceleration(user, user.Normalization.Time);
            user.Workers.Update();
            user.Buying.Update(true,true);
        }

        protected override void Edit(UserEditContext user, Input input, Output output)
        {
            // When the output price differs, input minus output is added back to resources.
            // Example: an input price of 100 and an output price of 80 return 20.
            if (input.BlackMarketItemId == null && input.Price.NotEquals(output.Price))
                user.Resources.Add(input.Price.Substract(output.Price));
        }

        protected override void Undo(UserEditContext user, Input input)
        {
            if (input.BlackMarketItemId == null)
            {
                user.Resources.Add(input.Price);
            }
            else
            {
                user.BlackMarket.AddItems(Item.Id, 1, true);
            }

            // Undo repeats the same three refreshes as PreEdit, after the payment has been
            // returned.
            user.ConstructionData.UpdateAcceleration(user, user.Normalization.Time);
            user.Workers.Update();
            user.Buying.Update(true, true);
            return;
        }


        public class Input
        {
            [Json("t")]
            public BoostTypeId TypeId;

            [Json("i")]
            public long? ObjectId;

            [Json("l")]
            public int? RequestedObjectLevel;

            /// <summary>
            /// Resource boost percentage.
            /// </summary>
            [Json("r")]
            public int ResourceBoostPercentage;

            [Json("a")]
            public bool AutoRenewal;

            /// <summary>
            /// Null means pay with Price; otherwise this is the id of the black market item to
            /// spend.
            /// </summary>
            [Json("b")]
            public int? BlackMarketItemId;

            [Json("p")] 
            public Resources Price;
        }

        public class Output
        {
            [Json("r")]
            public Resources Price;

            /// <summary>
            /// Resource boost until.
            /// </summary>
            [Json("u")]
            public DateTime? ResourceBoostUntil;
        }
    }
}
