/*
 * Takes an active gem out of its slot and returns it to the inactive list, spending one
 * black-market item. The item type must carry GemRemovalData whose inclusive level range covers
 * the gem's level. Validate stores the gem, and PreEdit records the old slot id so that Undo can
 * put the gem back in the same slot and refund the item.
 */
using Assets.Model.Common.Analytics;
using Assets.Model.Common.Errors;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Static;
using Assets.Model.Network.GameServer;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Gems.Commands
{
    public class RemoveGemCmd : UserEditCmd<RemoveGemCmd.Input, Void>
    {
        public class Input
        {
            [Json("g")]
            public long GemId;

            [Json("i")]
            public int ItemId;
        }

        private int _oldSlotId;
        private SceneObject _gemToRemove;

        public RemoveGemCmd(long gemId, int itemId)
        {
            EventCategory = EventCategory.Gems;
            Init("RemoveGem", new Input {GemId = gemId, ItemId = itemId});
        }

        protected override void Validate(UserReadContext user, Input input)
        {

            // The item type comes from static data, and only types with GemRemovalData can remove
            // gems.
            BlackMarketItem item = StaticData.Current.BlackMarketData.GetType(input.ItemId);
            if (item == null || item.GemRemovalData == null)
                throw new ClientLogicException(ErrorCode.BlackMarket_CannotFindItem, "Item type is not correct");

            if (user.BlackMarket.GetItemsCount(input.ItemId) <= 0)
                throw new ClientLogicException(ErrorCode.Gem_ItemIsNotFound, "Item is not found");

            _gemToRemove = user.Gem.GetActive(input.GemId);
            if (_gemToRemove == null)
                throw new ClientLogicException(ErrorCode.Gem_GemNotFound, "Gem is not found");

            int level = _gemToRemove.Level;
            
            // Both bounds are inclusive; e.g. a range of 1 to 4 accepts a level 4 gem and rejects
            // a level 5 gem.
            if (level < item.GemRemovalData.GemLevelFrom || level > item.GemRemovalData.GemLevelTo)
                throw new ClientLogicException(ErrorCode.Gem_InappropriateItemForSuchGem, "Can not remove such gem using such item");
        }

        protected override void PreEdit(UserEditContext user, Input input)
        {
            _oldSlotId = _gemToRemove.GemInfo.SlotId;
            // Unlike ActivateGemCmd, this edits the existing GemInfo in place and writes -1 while
            // the gem is inactive.
            _gemToRemove.GemInfo.SlotId = -1;
            user.Gem.ActiveGems.Remove(_gemToRemove);
            user.Gem.Gems.Add(_gemToRemove);

            user.BlackMarket.RemoveItems(input.ItemId, 1);
            user.Gem.OnChanged.Enqueue();
        }

        protected override void Undo(UserEditContext user, Input input)
        {
            _gemToRemove.GemInfo.SlotId = _oldSlotId;
            user.Gem.ActiveGems.Add(_gemToRemove);
            user.Gem.Gems.Remove(_gemToRemove);

            user.BlackMarket.AddItems(input.ItemId, 1, true);
            user.Gem.OnChanged.Enqueue();
        }
    }
}
