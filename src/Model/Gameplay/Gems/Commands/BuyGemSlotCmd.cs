using Assets.Model.Common.Errors;
using Assets.Model.Network.GameServer;
using Assets.Model.Common.Analytics;

namespace Assets.Model.Gameplay.Gems.Commands
{
    public class BuyGemSlotCmd : UserEditCmd<bool>
    {
        /// <summary>
        /// Black market item id of the slot activator; Validate, PreEdit and Undo all use it.
        /// </summary>
        private const int GemSlotActivatorItemId = 800;

        public BuyGemSlotCmd()
        {
            EventCategory = EventCategory.Gems;
            Init("BuyGemSlot");
        }

        protected override void Validate(UserReadContext user)
        {
            // A null count counts as all slots active, so buying needs a set count below three.
            if (!user.Gem.ActiveGemsCount.HasValue || user.Gem.ActiveGemsCount.Value >= 3)
                throw new ClientLogicException(ErrorCode.Gem_AllSlotsAreAlreadyActive, "All slots are already active");

            if (user.BlackMarket.GetItemsCount(GemSlotActivatorItemId) <= 0)
                throw new ClientLogicException(ErrorCode.Gem_UserDoesNotHaveItemForGemSlotActivation, "User has no item for gem slot activation");
        }

        protected override void PreEdit(UserEditContext user)
        {
            if (user.Gem.ActiveGemsCount.HasValue)
                user.Gem.ActiveGemsCount = user.Gem.ActiveGemsCount + 1;
            // Each purchase consumes exactly one activator, and Undo returns it.
            user.BlackMarket.RemoveItems(GemSlotActivatorItemId, 1);
        }

        protected override void Undo(UserEditContext user)
        {
            if (user.Gem.ActiveGemsCount.HasValue)
                user.Gem.ActiveGemsCount = user.Gem.ActiveGemsCount - 1;
            user.BlackMarket.AddItems(GemSlotActivatorItemId, 1, true);
        }
    }
}
