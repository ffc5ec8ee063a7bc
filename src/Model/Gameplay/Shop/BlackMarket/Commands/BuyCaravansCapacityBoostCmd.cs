/*
 * Buys a caravan capacity boost for resources. Validate finds the boost by id, checks the price
 * and rejects the purchase once the current percent is at or above the cap. PreEdit charges the
 * price, saves the old percent, raises it by the boost value up to the cap and recalculates
 * acceleration. Undo refunds the price, writes the saved percent back and recalculates again.
 */
using System;
using System.Linq;
using Assets.Model.Common.Analytics;
using Assets.Model.Common.Errors;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Static.Data;
using Assets.Model.Network.GameServer;
using Void = Assets.Model.Network.GameServer.Void;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Shop.BlackMarket.Commands
{
    public class BuyCaravansCapacityBoostCmd :
                 UserEditCmd<BuyCaravansCapacityBoostCmd.Input, Void>
    {
        public class Input
        {
            [Json("i")] public CaravansCapacityBoostTypeId CaravansBoostId;
        }

        /// <summary>
        /// Boost found in Validate; PreEdit and Undo use its price and value.
        /// </summary>
        private CaravansCapacityBoostType _boostType;
        /// <summary>
        /// Percent before PreEdit, possibly null. Undo restores it exactly instead of subtracting
        /// the boost, which the cap could make wrong.
        /// </summary>
        private int? _caravanCapacityPercent;

        public BuyCaravansCapacityBoostCmd(CaravansCapacityBoostTypeId typeId)
        {
            EventCategory = EventCategory.Shop;
            Init("BlackMarket.BuyCaravansCapacity", new Input{CaravansBoostId = typeId});
        }

        protected override void Validate(UserReadContext user,
                                         Input input)
        {
            _boostType = StaticData.Current.BlackMarketData.CaravansCapacityBoosts.FirstOrDefault(
                            b => b.TypeId == input.CaravansBoostId);
            if(_boostType == null)
            {
                throw new ClientLogicException(ErrorCode.BlackMarket_InvalidCaravansCapacityBoostId,
                                               "Invalid caravans boost id");
            }
            if(!user.Resources.IsEnough(_boostType.Price))
            {
                throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources,
                                               "Not enough resources to buy offer");
            }
            var boostPercent = user.ConstructionData.CaravanCapacityPercentBoost;
            // A null percent means no boost yet and is never rejected here.
            if(boostPercent.HasValue &&
               boostPercent.Value >= StaticData.Current.KnownUsersData.MaxCaravansCapacityBoost)
            {
                throw new ClientLogicException(ErrorCode.BlackMarket_CaravansCapacityBoostLimitReached,
                                               "Maximum boost reached");
            }
        }

        protected override void PreEdit(UserEditContext user,
                                       Input input)
        {
            user.Resources.Substract(_boostType.Price);
            _caravanCapacityPercent = user.ConstructionData.CaravanCapacityPercentBoost;
            // Nullable addition: with no current percent the sum is null, and the boost value
            // alone is used below.
            var capacityBoost = user.ConstructionData.CaravanCapacityPercentBoost + _boostType.BoostValue;
            // Example: a current 40, boost 25 and cap 50 give 50; no current percent and a boost
            // of 25 give 25.
            user.ConstructionData.CaravanCapacityPercentBoost =
                Math.Min((int)(capacityBoost ?? _boostType.BoostValue),
                         (int) StaticData.Current.KnownUsersData.MaxCaravansCapacityBoost);
            // Acceleration is recomputed at the normalization time so that it reflects the new
            // percent.
            user.ConstructionData.UpdateAcceleration(user, user.Normalization.Time);
        }

        protected override void Edit(UserEditContext user,
                                    Input input,
                                    Void output)
        {
            Notify(user);
        }

        protected override void EditOnFullUserRefresh(UserEditContext user,
                                                      Input input,
                                                      Void output)
        {
            Notify(user);
        }

        protected override void Undo(UserEditContext user,
                                     Input input)
        {
            user.Resources.Add(_boostType.Price);
            // Restores the saved value as it was, null included.
            user.ConstructionData.CaravanCapacityPercentBoost = _caravanCapacityPercent;
            user.ConstructionData.UpdateAcceleration(user, user.Normalization.Time);
        }

        private void Notify(UserEditContext user)
        {
            user.Notifications.BlackMarketCaravanBoostBought(_boostType);
        }
    }
}
