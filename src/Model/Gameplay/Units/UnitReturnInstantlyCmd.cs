/*
 * Brings a unit that is moving back home at once in exchange for a resource price. Validate caches
 * the unit and the locally computed price and checks affordability. PreEdit deducts the price and
 * sets the arrival to Normalization.Time, saving the previous arrival. Edit reconciles both with
 * the Price and ArrivalTime in Output. Undo refunds the local price and restores the saved
 * arrival.
 */
using System;
using System.Linq;
using Assets.Model.Common.Analytics;
using Assets.Model.Common.Errors;
using Assets.Model.Gameplay.Common;
using Assets.Model.Network.GameServer;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Units
{
    public class UnitReturnInstantlyCmd : UserEditCmd<UnitReturnInstantlyCmd.Input, UnitReturnInstantlyCmd.Output>
    {
        private Unit _unit;
        private Resources _price;
        private DateTime _prevArrivalTime;

        public UnitReturnInstantlyCmd(UserRef<Unit> unit)
        {
            EventCategory = EventCategory.Units;

            // Uses ReadUser, unlike the other unit commands, which use ReadUserOrUseCurrent.
            using (UserReadContext userContext = AppModel.ReadUser())
            {
                Init("UnitReturnInstantly", new Input
                {
                    UnitId = unit.Get(userContext).UnitId
                });
            }
        }

        protected override void Validate(UserReadContext user, Input input)
        {
            _unit = user.Units.Get().SingleOrDefault(u => u.UnitId == input.UnitId && u.StateMovingBack != null && u.OwnerUserId == user.Id);
            if (_unit == null)
            {
                throw new ClientLogicException(ErrorCode.Unit_UnitNotFound, "Unit not found or not moving back");
            }

            // Cached so that PreEdit, Edit and Undo all use the same amount.
            _price = user.Shop.GetInstantUnitReturnPrice(_unit);
            if (!user.Resources.IsEnough(_price))
            {
                throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enough resources to return unit");
            }
        }

        protected override void PreEdit(UserEditContext user, Input input)
        {
            user.Resources.Substract(_price);

            // Each later step checks StateMovingBack again before touching ArrivalTime.
            if (_unit.StateMovingBack != null)
            {
                _prevArrivalTime = _unit.StateMovingBack.ArrivalTime;
                _unit.StateMovingBack.ArrivalTime = user.Normalization.Time;
                user.Units.OnUnitStateChanged.Enqueue(_unit);
            }
        }

        protected override void Edit(UserEditContext user, Input input, Output output)
        {
            if (_price.NotEquals(output.Price))
            {
                // Adds back the local price minus the price in Output; for example, 100 charged
                // locally against 80 in Output refunds 20.
                user.Resources.Add(_price.Substract(output.Price));
            }

            if (_unit.StateMovingBack != null)
            {
                _unit.StateMovingBack.ArrivalTime = output.ArrivalTime;
                user.Units.OnUnitStateChanged.Enqueue(_unit);
            }
        }

        protected override void Undo(UserEditContext user, Input input)
        {
            // Refunds the full locally computed price.
            user.Resources.Add(_price);

            if (_unit.StateMovingBack != null)
            {
                _unit.StateMovingBack.ArrivalTime = _prevArrivalTime;
                user.Units.OnUnitStateChanged.Enqueue(_unit);
            }
        }

        public class Input
        {
            [Json("i")] public long UnitId;
        }

        public class Output
        {
            [Json("p")] public Resources Price;
            [Json("a")] public DateTime ArrivalTime;
        }
    }
}
