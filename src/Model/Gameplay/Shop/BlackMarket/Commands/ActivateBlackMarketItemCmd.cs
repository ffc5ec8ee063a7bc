using System;
using System.Collections.Generic;
using Assets.Model.Common.Analytics;
using Assets.Model.Common.Errors;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Static;
using Assets.Model.Network.GameServer;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Shop.BlackMarket.Commands
{
    /// <summary>
    /// Consumes one already-bought item: the count is taken locally up front and the server's
    /// result fills in boost end time or gems afterwards.
    /// </summary>
    public class ActivateBlackMarketItemCmd : UserEditCmd<ActivateBlackMarketItemCmd.Input, ActivateBlackMarketItemCmd.Output>
    {
        public class Input
        {
            [Json("i")] public int Id;
        }
        public class Output
        {
            [Json("b")] public MininBoostActivationResult MininBoostActivationResult;
            [Json("c")] public ChestActivationResult ChestActivationResult;
        }
        
        public class ChestActivationResult
        {
            [Json("g")] public List<SceneObject> Gems;
        }

        public class MininBoostActivationResult
        {
            [Json("u")] public DateTime? Until;
        }

        private BlackMarketItem _item;
        private ItemActivationState _activationState;

        public ActivateBlackMarketItemCmd(int id)
        {
            EventCategory = EventCategory.Shop;
            Init("BlackMarket.ActivateItem", new Input { Id = id });
        }

        protected override void Validate(UserReadContext user, Input input)
        {
            // Checks ownership before the static lookup, so an unowned id reports the
            // missing-bought-item error even when the type also does not exist.
            if (user.BlackMarket.GetItemsCount(input.Id) < 1)
                throw new ClientLogicException(ErrorCode.BlackMarket_CannotFindBoughtItem, "Threre is no item with such id");

            _item = StaticData.Current.BlackMarketData.GetType(input.Id);
            if(_item == null)
                throw new ClientLogicException(ErrorCode.BlackMarket_CannotFindItem, "Cannot find item type");
        }

        protected override void PreEdit(UserEditContext user, Input input)
        {
            // The returned state is kept so Undo can reverse exactly this activation.
            _activationState = user.BlackMarket.ActivateItem(_item);
            user.BlackMarket.RemoveItems(_item.Id, 1);
        }

        protected override void Edit(UserEditContext user, Input input, Output output)
        {
            if (_item.ResourcesBoostData != null)
            {
                var boostType = user.BlackMarket.GetBoostType(_item);
                var mininBoost = user.ConstructionData.GetMiningBoost(boostType);
                // The end time comes only from the server; a boost item whose answer lacks Until
                // throws here when .Value is read.
                mininBoost.Until = output.MininBoostActivationResult.Until.Value;
            }

            if(_item.ChestData != null)
            {
                user.Gem.Add(output.ChestActivationResult.Gems);
            }

            user.Notifications.ItemActivated(_item, false);
        }

        protected override void Undo(UserEditContext user, Input input)
        {
            // Restores in the reverse order of PreEdit: activation first, then the item count.
            user.BlackMarket.UndoActivate(_activationState);
            user.BlackMarket.AddItems(_item.Id, 1, true);
        }
    }
}
