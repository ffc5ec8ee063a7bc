/*
 * A view model for one gem slot. Refresh sets the lock flag from the user's gem data. It then
 * finds the active gem whose SlotId equals this slot's Id and loads it into GemControl and
 * Bonuses, or clears the slot when there is none. OnClick acts on that result: an inserted gem
 * opens the extract popup, and a locked slot offers the items that can unlock it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Forms.BlackMarket;
using Assets.ViewModel.Forms.BlackMarket;
using Assets.ViewModel.Base.Popups;
using Assets.ViewModel.Popups;
using Assets.ViewModel.Base.Popups.ActivategemPopup;
using Assets.ViewModel.Base.Popups.BuyAndUseItemPopup;
using Assets.Model.Common.Localization;

namespace Assets.ViewModel.Base.Forms.Gems
{
    public class GemSlotContext : RefreshableContext
    {
        /// <summary>
        /// Slot number, compared with ActivatedSlots, with ActiveGemsCount and with each gem's
        /// SlotId.
        /// </summary>
        public int Id { get; set; }

        public readonly BoolProperty Light = new BoolProperty();
        public readonly BoolProperty SlotLocked = new BoolProperty();
        public readonly BoolProperty GemInserted = new BoolProperty();

        public GemContext GemControl = new GemContext();
        public readonly GemBonusContext Bonuses = new GemBonusContext();
        private SceneObject _activeGem;

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Gem.OnChanged);
            // A gem set into a slot is told by its own event.
            Subscriber.Enable(user.Gem.OnStateChanged);
        }

        protected override void Refresh(UserReadContext user)
        {
            if(user.Gem.ActivatedSlots != null)
            {
                // An explicit list of activated slots overrides both count-based rules below.
                SlotLocked.Set(!user.Gem.ActivatedSlots.Contains(Id));
            }
            else if(AppModel.Settings.Features.IsGemSlotsFixEnabled)
            {
                var activeGemsCount = user.Gem.ActiveGemsCount;
                // With the fix flag, a count of 3 gives a limit of 2, so slots 0 to 2 are open and
                // slot 3 is locked; a null count locks nothing.
                int? nullableLockedId = activeGemsCount != null ? activeGemsCount.Value - 1 : (int?)null;
                SlotLocked.Set(nullableLockedId != null && Id > nullableLockedId.Value);
            }
            else
            {
                var activeGemsCount = user.Gem.ActiveGemsCount;
                // Without the flag, the same count of 3 locks only slots above 3, so slot 3 stays
                // open.
                SlotLocked.Set(activeGemsCount != null && Id > activeGemsCount.Value);
            }

            _activeGem = GetActiveGem(user, Id);
            if(_activeGem == null)
            {
                // The lock flag was already set above; only the gem display is reset.
                Clear();
                return;
            }

            GemInserted.Set(_activeGem != null);

            // A gem without affected types stays marked as inserted, but GemControl and Bonuses
            // are not updated for it.
            if(_activeGem.Type == null
               || _activeGem.Type.GemInfo == null
               || _activeGem.Type.GemInfo.AffectedTypes == null
               || _activeGem.Type.GemInfo.AffectedTypes.Count == 0)
                return;

            GemControl.Set(new GemContext.Params
                {
                    Id = _activeGem.Id,
                    TypeId = _activeGem.TypeId,
                    Level = _activeGem.Level,
                    Enabled = true,
                });

            // Bonuses are loaded from the gem's type and level, with false as the third argument.
            Bonuses.Set(_activeGem.TypeId, _activeGem.Level, false);
        }

        private static SceneObject GetActiveGem(UserReadContext user, int slotId)
        {
            var gems = user.Gem.ActiveGems;
            if(gems == null) return null;

            // Returns the first active gem in this slot, or null when there is no list or no gem
            // in the slot.
            foreach(var item in gems)
            {
                if(item.GemInfo.SlotId == slotId)
                    return item;
            }

            return null;
        }

        public void Clear()
        {
            // SlotLocked and Bonuses keep their values; only the gem display and the inserted flag
            // change.
            GemControl.Clear();
            GemInserted.Set(false);
        }

        protected void OnClick()
        {
            // The inserted check comes first, so a slot that holds a gem opens extraction even if
            // it is also marked locked.
            if(GemInserted)
            {
                AppViewModel.Popups.Open(PopupType.ExtractGemPopup, new ExtractGemPopupContext.State() {Gem = _activeGem});
            }
            else if(SlotLocked)
            {
                IEnumerable<KeyValuePair<BlackMarketItemBaseContext.Parameters, Action>> items;
                using (var user = AppModel.ReadUser())
                {
                    // Only slot activator items are kept, and each is paired with an action that
                    // runs BuyGemSlotCmd for this slot's Id.
                    items = BlackMarketItemsProvider.GetGemRemovalItems(user, BlackMarketItemsProvider.State.AllItems, true).Where(p => p.Item.ItemTypeId == Assets.Model.Base.Gameplay.Shop.BlackMarket.Data.BlackMarketItemTypeId.SlotActivatorItems).Select(p => new KeyValuePair<BlackMarketItemBaseContext.Parameters, Action>(p, () => new Assets.Model.Gameplay.Gems.Commands.BuyGemSlotCmd(Id).Execute()));
                }
                AppViewModel.Popups.Open(PopupType.BuyAndUseItemPopup, new BuyAndUseItemContext.CastomState()
                {
                    Items = items,
                    Header = Localizer.Instance.Localize("popups-gems-unlockSlotPopup-title"),
                    Description = Localizer.Instance.Localize("popups-gems-unlockSlotPopup-articleAttention-keyExist"),
                });
            }
        }
    }
}
