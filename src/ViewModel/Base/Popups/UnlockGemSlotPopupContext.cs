/*
 * Backs a popup for unlocking a gem slot with a slot-activator key from the black market.
 * OnEnabled counts the user's keys and sets SlotKeyState; only when there is no key does it fill
 * in the key's price and name. Use sends BuyGemSlotCmd for the slot taken from the state.
 * BuyAndUse first runs a confirmed purchase of a key and calls Use once that purchase succeeds.
 */
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Gameplay.Gems.Commands;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.Model.Network.GameServer;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Controls;
using System;
using System.Linq;
using Assets.ViewModel.Popups;

namespace Assets.ViewModel.Base.Popups
{
    public class UnlockGemSlotPopupContext : PopupContext<UnlockGemSlotPopupContext.State>
    {
        public class State
        {
            public int SlotId;
        }

        /// <summary>
        /// These values are stored in SlotKeyState as ints: 0 without a key, 1 with at least one.
        /// </summary>
        public enum KeyState
        {
            KeyDoesNotExist = 0,
            KeyExist = 1
        }

        private int _slotId;
        public readonly IntProperty SlotKeyState = new IntProperty();
        public readonly ResourcesContext Resources = new ResourcesContext();
        public readonly StringProperty Name = new StringProperty();

        public UnlockGemSlotPopupContext()
        {
        }

        protected override void Set()
        {
            _slotId = CurrentState.SlotId;
        }

        protected override void OnEnabled()
        {
            var key = StaticData.Current.BlackMarketData.GetType((int) BlackMarketItemId.SlotActivator);
            var keysCount = 0;
            Model.Gameplay.Common.Resources resources;
            // The count and price are read inside the user read scope; the properties are set only
            // after the scope is disposed.
            using (var user = AppModel.ReadUser())
            {
                keysCount = user.BlackMarket.BoughtItems.Count(i => i.TypeId == BlackMarketItemId.SlotActivator);
                resources = user.Shop.GetBlackMarketItemPrice(key);
            }

            // With at least one key the method stops here, leaving the price and name as they
            // were.
            SlotKeyState.Set(keysCount > 0 ? (int) KeyState.KeyExist : (int)KeyState.KeyDoesNotExist);
            if (keysCount > 0)
                return;

            Resources.Set(resources, string.Empty);
            Name.Set((string) key.Name);
            SlotKeyState.Set((int) KeyState.KeyDoesNotExist);
        }

        public void BuyAndUse()
        {
            // This popup closes right after the confirmation opens. The purchase and the follow-up
            // Use run later from the confirmation's callback, and Use runs only if the buy command
            // reports Ok.
            AppViewModel.Alerts.Open(PopupType.PurchaseConfirmationPopup,
                PurchaseConfirmationContext.State.MakePurchaseConfirmation(Resources.Resources, delegate
                {
                    new Model.Gameplay.Shop.BlackMarket.Commands.BuyBlackMarketItemCmd((int)BlackMarketItemId.SlotActivator).IfOk(delegate(IGameCmd cmd)
                    {
                        Use();
                    }).Execute();
                }));
            ClosePopup();
        }

        public void Use()
        {
            // The popup is closed on Ok and again when the command finishes.
            new BuyGemSlotCmd(_slotId).IfOk(delegate(IGameCmd cmd)
            {
                ClosePopup();
            }).IfFinished(delegate(IGameCmd cmd)
            {
                ClosePopup();
            }).Execute();
        }

        public override void ClosePopup()
        {
            Close();
        }
    }
}
