/*
 * Shortens an owned unit's return trip by spending one boost item from the black market. Validate
 * finds the unit and item and caches them in fields that PreEdit, Edit and Undo then use, so it
 * must run first on the same instance. PreEdit removes one item and moves ArrivalTime earlier by
 * the boost duration, never earlier than Normalization.Time, saving the old value. Edit overwrites
 * the estimate with the ArrivalTime from Output. Undo returns the item and restores the saved
 * arrival.
 */
using System;
using System.Linq;
using Assets.Model.Common.Analytics;
using Assets.Model.Common.Errors;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Static;
using Assets.Model.Network.GameServer;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Units
{
    public class UnitReturnBoostCmd : UserEditCmd<UnitReturnBoostCmd.Input, UnitReturnBoostCmd.Output>
    {
        private Unit _unit;
        private BlackMarketItem _item;
        /// <summary>
        /// Saved by PreEdit so Undo can restore it.
        /// </summary>
        private DateTime _prevArrivalTime;

        public UnitReturnBoostCmd(UserRef<Unit> unit, int blackMarketItemId)
        {
            EventCategory = EventCategory.Units;

            using (UserReadContext userContext = AppModel.ReadUserOrUseCurrent())
            {
                Init("UnitReturnBoost", new Input
                {
                    UnitId = unit.Get(userContext).UnitId,
                    BlackMarketItemId = blackMarketItemId
                });
            }
        }

        protected override void Validate(UserReadContext user, Input input)
        {
            // Only units that are currently moving back qualify.
            _unit = user.Units.Get().SingleOrDefault(u => u.UnitId == input.UnitId && u.StateMovingBack != null && u.OwnerUserId == user.Id);
            if (_unit == null)
            {
                throw new ClientLogicException(ErrorCode.Unit_UnitNotFound, "Unit not found or not moving back");
            }

            _item = StaticData.Current.BlackMarketData.GetType(input.BlackMarketItemId);
            if (_item == null)
            {
                throw new ClientLogicException(ErrorCode.BlackMarket_CannotFindItem, "Invalid item type");
            }

            if (_item.BoostData == null)
            {
                throw new ClientLogicException(ErrorCode.BlackMarket_CannotActivateBoughtItem, "The item is not boost item");
            }

            // Compares each bought item's Id, cast to int, with the requested item id.
            if (!user.BlackMarket.BoughtItems.Exists(bmi => (int)bmi.Id == input.BlackMarketItemId))
            {
                throw new ClientLogicException(ErrorCode.BlackMarket_CannotFindBoughtItem, "There is no item with such id");
            }
        }

        protected override void PreEdit(UserEditContext user, Input input)
        {
            _prevArrivalTime = _unit.StateMovingBack.ArrivalTime;
            var boostTime = TimeSpan.FromSeconds(_item.BoostData.TimeSeconds);

            DateTime newArrivalTime = _prevArrivalTime.Subtract(boostTime);
            user.BlackMarket.RemoveItems(input.BlackMarketItemId, 1);
            // Example: arrival 12:30 with a 600 s boost becomes 12:20. With a 3600 s boost, 11:30
            // is at or before a normalized time of 12:05, so the arrival is clamped to 12:05.
            _unit.StateMovingBack.ArrivalTime = (newArrivalTime <= user.Normalization.Time) ? user.Normalization.Time : newArrivalTime;
            user.Units.OnUnitStateChanged.Enqueue(_unit);
        }

        protected override void Edit(UserEditContext user, Input input, Output output)
        {
            // The ArrivalTime in Output replaces the local estimate made in PreEdit.
            _unit.StateMovingBack.ArrivalTime = output.ArrivalTime;
            user.Units.OnUnitStateChanged.Enqueue(_unit);
        }

        protected override void Undo(UserEditContext user, Input input)
        {
            // Returns the item by its cached type object, while PreEdit removed it by id.
            user.BlackMarket.AddItems(_item, 1);
            _unit.StateMovingBack.ArrivalTime = _prevArrivalTime;
            user.Units.OnUnitStateChanged.Enqueue(_unit);
        }

        public class Input
        {
            [Json("i")] public long UnitId;
            [Json("b")] public int BlackMarketItemId;
        }

        public class Output
        {
            [Json("p")] public Gameplay.Common.Resources Price;
            [Json("a")] public DateTime ArrivalTime;
        }
    }
}
