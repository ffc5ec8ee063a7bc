/*
 * Buys several units of one black-market item type, either into the inventory or activated at
 * once. Validate looks up the type and fixes the total price. PreEdit charges that price and bumps
 * resource-pack counters per unit. It then either activates each unit, recording its state, or
 * adds all units to the inventory. Edit applies output's boost end time and gems when activating,
 * raises the notification and settles any gap between the charged price and output's price. Undo
 * takes PreEdit's steps back.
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
    public class BuyBlackMarketItemCmd : UserEditCmd<BuyBlackMarketItemCmd.Input, BuyBlackMarketItemCmd.Output>
    {
        public class Input
        {
            [Json("i")]
            public int Id;
            [Json("b")]
            public bool Activate;
            [Json("c")]
            public int? Count;
        }
        public class Output
        {
            [Json("p")]
            public Resources Price;
            [Json("r")]
            public ActivateResult ActivateResult;
        }

        public class ActivateResult
        {
            [Json("b")]
            public MininBoostActivationResult MininBoostActivationResult;
            [Json("c")]
            public ChestActivationResult ChestActivationResult;
        }
        
        public class ChestActivationResult
        {
            [Json("g")]
            public List<SceneObject> Gems;
        }

        public class MininBoostActivationResult
        {
            [Json("u")]
            public DateTime? Until;
        }

        private BlackMarketItem _item;
        private readonly List<ItemActivationState> _activationStates = new List<ItemActivationState>();
        private int _count;
        /// <summary>
        /// Total price computed once in Validate; it is used for the charge, for the comparison
        /// with output's price and for the refund in Undo.
        /// </summary>
        private Resources _price;

        /// <summary>
        /// Buys count items of the type at once; Validate rejects a count of zero or below.
        /// </summary>
        public BuyBlackMarketItemCmd(int itemId, bool activate = false, int count = 1)
        {
            EventCategory = EventCategory.Shop;
            Init("BlackMarket.BuyItem", new Input { Id = itemId, Activate = activate, Count = count });
        }

        protected override void Validate(UserReadContext user, Input input)
        {
            _item = StaticData.Current.BlackMarketData.GetType(input.Id);
            if(_item == null)
                throw new ClientLogicException(ErrorCode.BlackMarket_CannotFindItem, "Invalid item type");
            // A missing count means one unit; zero or below is rejected.
            _count = input.Count ?? 1;
            if (_count <= 0)
                throw new ClientLogicException(ErrorCode.BlackMarket_CannotFindItem, "Invalid item count");
            // The total is the unit price scaled by the count, e.g. a unit price of 50 and a count
            // of 3 give 150.
            _price = Resources.Scale(_item.Price, _count);
        }

        protected override void PreEdit(UserEditContext user, Input input)
        {
            user.Resources.Substract(_price);
            _activationStates.Clear();
            for (int i = 0; i < _count; i++)
            {
                // Each unit bumps the pack counter once, matched by one decrement per unit in
                // Undo.
                user.BlackMarket.IncrementResourcePacksIfNeed(_item);
                if (input.Activate)
                    _activationStates.Add(user.BlackMarket.ActivateItem(_item));
            }

            // Units that are not activated go to the inventory in a single call.
            if (!input.Activate)
            {
                user.BlackMarket.AddItems(_item, _count);
            }

            user.Buying.Update(true, false);
        }

        protected override void Edit(UserEditContext user, Input input, Output output)
        {
            if (input.Activate && _item.ResourcesBoostData != null)
            {
                var boostType = user.BlackMarket.GetBoostType(_item);
                var mininBoost = user.ConstructionData.GetMiningBoost(boostType);
                // When a boost item is activated, output must carry an end time; a null one fails
                // the edit with an ArgumentException.
                if(output.ActivateResult.MininBoostActivationResult.Until == null)
                    throw new ArgumentException("until time must be not null");
                mininBoost.Until = output.ActivateResult.MininBoostActivationResult.Until.Value;
            }

            if(input.Activate && _item.ChestData != null)
            {
                user.Gem.Add(output.ActivateResult.ChestActivationResult.Gems);
            }

            Notify(user, input);

            // When output's price differs, _price minus output's price is added back, e.g. 150
            // charged and 120 in output gives 30 back, a net charge of 120.
            if (_price.NotEquals(output.Price))
                user.Resources.Add(_price.Clone().Substract(output.Price));
        }

        /// <summary>
        /// On a full user refresh only the notification is raised; the boost time, gems and price
        /// gap from output are not applied here.
        /// </summary>
        protected override void EditOnFullUserRefresh(UserEditContext user, Input input, Output output)
        {
            Notify(user, input);
        }

        protected override void Undo(UserEditContext user, Input input)
        {
            user.Resources.Add(_price);
            // Activations are undone newest first, opposite to the order PreEdit recorded them.
            for (int i = _activationStates.Count - 1; i >= 0; i--)
                user.BlackMarket.UndoActivate(_activationStates[i]);
            for (int i = 0; i < _count; i++)
                user.BlackMarket.DecrementResourcePacksIfNeed(_item);

            if (!input.Activate)
            {
                user.BlackMarket.RemoveItems(_item.Id, _count);
            }

            user.Buying.Update(true, false);
        }

        /// <summary>
        /// Activating on purchase raises the activation notification flagged true; a plain purchase
        /// raises the bought notification.
        /// </summary>
        private void Notify(UserEditContext user, Input input)
        {
            if (input.Activate)
            {
                user.Notifications.ItemActivated(_item, true);
            }
            else
            {
                user.Notifications.BlackMarketItemBought(_item);
            }
        }
    }
}
