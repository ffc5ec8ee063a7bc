/*
 * Opens one more gem slot in exchange for one black-market activator item. Validate requires a set
 * ActiveGemsCount below 3, a slot that is not yet opened and at least one item. PreEdit raises the
 * count, records the slot and spends the item, and Undo reverses each of those steps.
 */
using Assets.Model.Common.Errors;
using Assets.Model.Network.GameServer;
using Assets.Model.Common.Analytics;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Gems.Commands
{
    public class BuyGemSlotCmd : UserEditCmd<BuyGemSlotCmd.Input, bool>
    {
        public class Input
        {
            [Json("i")] public int SlotId;
        }

        /// <summary>
        /// Item type id that is counted, spent and refunded for each slot purchase.
        /// </summary>
        private const int GemSlotActivatorItemId = 800;

        public BuyGemSlotCmd(int slotId)
        {
            EventCategory = EventCategory.Gems;
            Init("BuyGemSlot", new Input {SlotId = slotId});
        }

        protected override void Validate(UserReadContext user, Input input)
        {
            // A null count is treated the same as all slots being open, so the purchase is
            // refused.
            if (!user.Gem.ActiveGemsCount.HasValue || user.Gem.ActiveGemsCount.Value >= 3)
                throw new ClientLogicException(ErrorCode.Gem_AllSlotsAreAlreadyActive, "All slots are already active");
            // When ActivatedSlots is null the duplicate check is skipped; this error carries no
            // error code.
            if (user.Gem.ActivatedSlots != null && user.Gem.ActivatedSlots.Contains(input.SlotId))
                throw new ClientLogicException("This slot already activated");

            if (user.BlackMarket.GetItemsCount(GemSlotActivatorItemId) <= 0)
                throw new ClientLogicException(ErrorCode.Gem_UserDoesNotHaveItemForGemSlotActivation, "User has no item for gem slot activation");
        }

        protected override void PreEdit(UserEditContext user, Input input)
        {
            if (user.Gem.ActiveGemsCount.HasValue)
                user.Gem.ActiveGemsCount = user.Gem.ActiveGemsCount + 1;
            if (user.Gem.ActivatedSlots != null)
                user.Gem.ActivatedSlots.Add(input.SlotId);
            user.BlackMarket.RemoveItems(GemSlotActivatorItemId, 1);
            user.Gem.OnChanged.Enqueue();
        }

        protected override void Undo(UserEditContext user, Input input)
        {
            if (user.Gem.ActiveGemsCount.HasValue)
                user.Gem.ActiveGemsCount = user.Gem.ActiveGemsCount - 1;
            if (user.Gem.ActivatedSlots != null)
                user.Gem.ActivatedSlots.Remove(input.SlotId);
            // Refunds the item spent in PreEdit.
            user.BlackMarket.AddItems(GemSlotActivatorItemId, 1, true);
            user.Gem.OnChanged.Enqueue();
        }
    }
}
