/*
 * Takes an active gem out of its slot and puts it into the Gems list by using up a black market
 * item whose static type has gem removal data. Validate checks the item type, that the user holds
 * one, that the gem is active and that its level fits the item's range, and keeps the gem for the
 * later steps. PreEdit and Undo move the gem between the two lists in opposite directions, saving
 * and restoring its slot id and the consumed item.
 */
using Assets.Model.Base.Common.Analytics;
using Assets.Model.Common.Errors;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Commands;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Network.GameServer;
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Gems.Commands
{
    public class RemoveGemCmd : UserEditCmd<RemoveGemCmd.Input, Void>
    {
        public class Input
        {
            [Json("g")] public long GemId;
            [Json("i")] public int ItemId;
        }

        public RemoveGemCmd(long gemId, int itemId) {
            EventCategory = EventCategory.Gems;
            Init("RemoveGem", new Input {GemId = gemId, ItemId = itemId});
        }

        /// <summary>
        /// Slot the gem held before PreEdit set it to -1.
        /// </summary>
        private int _oldSlotId;
        private SceneObject _gemToRemove;
        private UserBmiData _removedItem;

        protected override void Validate(UserReadContext user, Input input)
        {
            BlackMarketItem item = StaticData.Current.BlackMarketData.GetType(input.ItemId);
            if (item == null || item.GemRemovalData == null)
                throw new ClientLogicException(ErrorCode.BlackMarket_CannotFindItem,
                    "Item type is not correct");
            if (!user.BlackMarket.HasItems(input.ItemId))
                throw new ClientLogicException(ErrorCode.Gem_ItemIsNotFound, "Item is not found");

            _gemToRemove = user.Gem.GetActive(input.GemId);
            if (_gemToRemove == null)
                throw new ClientLogicException(ErrorCode.Gem_GemNotFound, "Gem is not found");

            var gemLevel = _gemToRemove.Level;
            // The range is inclusive at both ends: with GemLevelFrom 2 and GemLevelTo 4, levels 2
            // to 4 pass and level 5 fails.
            if (gemLevel < item.GemRemovalData.GemLevelFrom ||
                gemLevel > item.GemRemovalData.GemLevelTo)
                throw new ClientLogicException(ErrorCode.Gem_InappropriateItemForSuchGem,
                    "Can not remove such gem using such item");
        }

        protected override void PreEdit(UserEditContext user, Input input) {
            _oldSlotId = _gemToRemove.GemInfo.SlotId;
            // The existing GemInfo is edited in place, so the old slot id must be copied first for
            // Undo.
            _gemToRemove.GemInfo.SlotId = -1;

            user.Gem.ActiveGems.Remove(_gemToRemove);
            user.Gem.Gems.Add(_gemToRemove);
            _removedItem = user.BlackMarket.RemoveActiveItem(input.ItemId);
            user.Gem.OnChanged.Enqueue();
        }

        protected override bool Undo(UserEditContext user, Input input) {
            _gemToRemove.GemInfo.SlotId = _oldSlotId;
            user.Gem.ActiveGems.Add(_gemToRemove);
            user.Gem.Gems.Remove(_gemToRemove);
            user.BlackMarket.AddItem(_removedItem);
            user.Gem.OnChanged.Enqueue();
            return false;
        }
    }
}
