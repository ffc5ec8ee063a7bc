/*
 * Uses up several owned black-market items of one type at once. Validate checks the count against
 * what the user owns and looks up the static item type, caching both in fields. PreEdit activates
 * each unit, keeping one activation state per unit, and then takes the units out of the inventory.
 * Edit applies what output returns (a mining boost end time and chest gems) and raises the
 * notification. Undo unwinds the recorded activations and puts the units back.
 */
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
    public class ActivateBlackMarketItemCmd : UserEditCmd<ActivateBlackMarketItemCmd.Input, ActivateBlackMarketItemCmd.Output>
    {
        public class Input
        {
            [Json("i")] public int Id;
            [Json("c")] public int? Count;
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

        /// <summary>
        /// Static type looked up in Validate; PreEdit, Edit and Undo all read it, so Validate must
        /// have run first.
        /// </summary>
        private BlackMarketItem _item;
        /// <summary>
        /// Holds one entry per activated unit; PreEdit fills it and Undo consumes it.
        /// </summary>
        private readonly List<ItemActivationState> _activationStates = new List<ItemActivationState>();
        private int _count;

        /// <summary>
        /// Activates count items of the type at once; Validate rejects a count of zero or below.
        /// </summary>
        public ActivateBlackMarketItemCmd(int id, int count = 1)
        {
            EventCategory = EventCategory.Shop;
            Init("BlackMarket.ActivateItem", new Input { Id = id, Count = count });
        }

        protected override void Validate(UserReadContext user, Input input)
        {
            // A missing count means one unit. Zero or a negative count gets the same error as
            // owning too few, e.g. owning 2 and asking for 3 fails.
            _count = input.Count ?? 1;
            if (_count <= 0 || user.BlackMarket.GetItemsCount(input.Id) < _count)
                throw new ClientLogicException(ErrorCode.BlackMarket_CannotFindBoughtItem, "Threre is no item with such id");

            _item = StaticData.Current.BlackMarketData.GetType(input.Id);
            if(_item == null)
                throw new ClientLogicException(ErrorCode.BlackMarket_CannotFindItem, "Cannot find item type");
        }

        protected override void PreEdit(UserEditContext user, Input input)
        {
            // Cleared first so that states from an earlier run of this instance are not undone
            // twice.
            _activationStates.Clear();
            for (int i = 0; i < _count; i++)
                _activationStates.Add(user.BlackMarket.ActivateItem(_item));
            // Units leave the inventory only after every activation has been recorded.
            user.BlackMarket.RemoveItems(_item.Id, _count);
        }

        protected override void Edit(UserEditContext user, Input input, Output output)
        {
            if (_item.ResourcesBoostData != null)
            {
                var boostType = user.BlackMarket.GetBoostType(_item);
                var mininBoost = user.ConstructionData.GetMiningBoost(boostType);
                // Sets the mining boost's end time to the value from output rather than extending
                // it locally.
                mininBoost.Until = output.MininBoostActivationResult.Until.Value;
            }

            if(_item.ChestData != null)
            {
                user.Gem.Add(output.ChestActivationResult.Gems);
            }

            // False marks activation of items already owned; BuyBlackMarketItemCmd passes true
            // when it activates on purchase.
            user.Notifications.ItemActivated(_item, false);
        }

        protected override void Undo(UserEditContext user, Input input)
        {
            // States are undone newest first, the reverse of the order PreEdit recorded them.
            for (int i = _activationStates.Count - 1; i >= 0; i--)
                user.BlackMarket.UndoActivate(_activationStates[i]);
            user.BlackMarket.AddItems(_item.Id, _count, true);
        }
    }
}
