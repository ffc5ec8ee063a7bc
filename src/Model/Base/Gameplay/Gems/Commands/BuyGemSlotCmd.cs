/*
 * Unlocks a gem slot by spending one black market item of type 800. Validate refuses when
 * ActiveGemsCount is already three or more, when the slot is already in ActivatedSlots, or when no
 * such item is held. PreEdit removes the item, keeping the returned data, and adds the slot. Undo
 * lowers ActiveGemsCount, drops the slot id and gives the kept item back.
 */
using Assets.Model.Base.Common.Analytics;
using Assets.Model.Common.Errors;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Commands;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Network.GameServer;
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Gems.Commands
{
    public class BuyGemSlotCmd : UserEditCmd<BuyGemSlotCmd.Input, bool>
    {
        public class Input
        {
            [Json("i")] public int SlotId;
        }

        public BuyGemSlotCmd(int slotId) {
            EventCategory = EventCategory.Gems;
            Init("BuyGemSlot", new Input {SlotId = slotId});
        }

        /// <summary>
        /// Item data returned by RemoveActiveItem, handed back by Undo.
        /// </summary>
        private UserBmiData _removedItem;

        protected override void Validate(UserReadContext user, Input input) {
            if (user.Gem.ActiveGemsCount != null && user.Gem.ActiveGemsCount.Value >= 3)
                throw new ClientLogicException(ErrorCode.Gem_AllSlotsAreAlreadyActive,
                    "All slots are already active");
            if (user.Gem.ActivatedSlots != null && user.Gem.ActivatedSlots.Contains(input.SlotId))
                throw new ClientLogicException("This slot already activated");

            if (!user.BlackMarket.HasItems(800))
                throw new ClientLogicException(ErrorCode.Gem_UserDoesNotHaveItemForGemSlotActivation,
                    "User has no item for gem slot activation");
        }

        protected override void PreEdit(UserEditContext user, Input input) {
            _removedItem = user.BlackMarket.RemoveActiveItem(800);
            user.Gem.AddSlot(input.SlotId);
            user.Gem.OnChanged.Enqueue();
        }

        protected override bool Undo(UserEditContext user, Input input) {
            if (user.Gem.ActiveGemsCount != null) {
                user.Gem.ActiveGemsCount = user.Gem.ActiveGemsCount.Value - 1;
            }
            // List<int>.Remove removes the first element equal to the slot id, not the element at
            // that index, so slot 2 is removed from [0, 2] by value.
            user.Gem.ActivatedSlots.Remove(input.SlotId);
            user.BlackMarket.AddItem(_removedItem);
            user.Gem.OnChanged.Enqueue();
            return false;
        }
    }
}
