using System;
using System.Linq;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Gems;
using Assets.ViewModel.Base.Popups;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Forms.Gems
{
    /// <summary>
    /// Gems window with an activation tab and a crafting tab; the gem storage panel shows the
    /// gems for the selected tab. TabIndex follows the Tab enum.
    /// </summary>
    public class GemsFormContext : FormContext<GemsFormContext.State>
    {
        public enum Tab
        {
            Activation = 0,
            Crafting = 1,
        }

        public class State
        {
            public Tab TabToOpen;
        }

        public readonly IntProperty TabIndex = new IntProperty();
        public readonly GemsStorageControlContext Storage = new GemsStorageControlContext();
        public readonly Collection<GemSlotContext> Slots = new Collection<GemSlotContext>();

        public GemsFormContext()
        {
            TabIndex.OnChange += OnTabChange;
            Slots.Set(Enumerable.Range(0, GemWrapperReadOnly.ActiveGemsCountLimit).Select(id => new GemSlotContext { Id = id }));
        }

        protected override void Refresh(UserReadContext user)
        {
            CheckEmptyState();
            // A changed index sets the storage through OnTabChange.
            if (!TabIndex.Set((int)CurrentState.TabToOpen))
                SetStorage();
        }

        private void OnTabChange()
        {
            CheckEmptyState();
            CurrentState.TabToOpen = (Tab)TabIndex.Value;
            SetStorage();
        }

        private void SetStorage()
        {
            Storage.Set(new GemsStorageControlContext.Params
            {
                StorageState = CurrentState.TabToOpen == Tab.Activation
                    ? GemsStorageControlContext.State.Activation
                    : GemsStorageControlContext.State.Crafting,
                GemSeletedAction = CurrentState.TabToOpen == Tab.Activation ? OnGemSelected : (Action<long, int, int>)null
            });
        }

        /// <summary>
        /// A gem picked for activation goes to the first open slot that holds none.
        /// </summary>
        private void OnGemSelected(long gemId, int typeId, int level)
        {
            var slot = Slots.FirstOrDefault(s => !s.SlotLocked.Value && !s.GemInserted.Value);
            AppViewModel.Popups.Open(PopupType.ActivateGemPopup, new ActivateGemPopupContext.State { GemId = gemId, SlotId = slot != null ? slot.Id : -1 });
        }
    }
}
