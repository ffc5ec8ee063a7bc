/*
 * Moves one inactive gem into a chosen slot as an undoable user edit. Validate finds the gem,
 * checks that a slot is free, that neither the slot nor the gem's type is already active, and that
 * the gem lab's level allows the gem's level. PreEdit uses the gem stored by Validate, so Validate
 * must run first on the same instance. Undo puts back the saved GemInfo and moves the gem back to
 * the inactive list.
 */
using System.Linq;
using Assets.Model.Common.Analytics;
using Assets.Model.Common.Errors;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjects.Info;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Static;
using Assets.Model.Network.GameServer;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Gems.Commands
{
    public class ActivateGemCmd : UserEditCmd<ActivateGemCmd.Input, Void>
    {
        public class Input
        {
            [Json("g")]
            public long GemId;

            [Json("s")]
            public int SlotId;
        }

        private SceneObject _gemToActivate;
        private GemObjInfo _gemObjInfo;

        public ActivateGemCmd(long gemId, int slotId)
        {
            EventCategory = EventCategory.Gems;
            Init("ActivateGem", new Input {GemId = gemId, SlotId = slotId});
        }

        protected override void Validate(UserReadContext user, Input input)
        {
            // The hard cap of 3 always applies, and a set ActiveGemsCount can lower it; e.g. with
            // ActiveGemsCount 2 and two active gems, activation fails.
            if (user.Gem.ActiveGems.Count >= 3 || (user.Gem.ActiveGemsCount.HasValue && user.Gem.ActiveGems.Count >= user.Gem.ActiveGemsCount.Value))
                throw new ClientLogicException(ErrorCode.Gem_NoFreeGemSlots, "There is no free slot for active gems");

            // The null-conditional turns a null Gems list into a "not found" error rather than a
            // null dereference.
            _gemToActivate = user.Gem.Gems?.FirstOrDefault(g => g.Id == input.GemId);
            if (_gemToActivate == null)
                throw new ClientLogicException(ErrorCode.Gem_GemNotFound, "Gem is not found");

            // Rejects both an occupied slot and a second active gem of the same type.
            if (user.Gem.ActiveGems.Any(g => g.GemInfo.SlotId == input.SlotId) || user.Gem.ActiveGems.Any(g => g.TypeId == _gemToActivate.TypeId))
                throw new ClientLogicException(ErrorCode.Gem_CannotSetGemIntoSlot, "Can not set gem to given slot");
            
            var gemLab = user.Sector.GetBuilding((long)GemCraftSectorBuildings.GemCraftingLab);
            var gemLabLevelInfo = gemLab.Type.BuildingInfo.GetLevelInfo(gemLab.Level);
            // A null limit means no cap; e.g. a limit of 5 rejects a level 6 gem.
            if (gemLabLevelInfo.GemCraftLevelLimit != null && _gemToActivate.Level > gemLabLevelInfo.GemCraftLevelLimit)
                throw new ClientLogicException(ErrorCode.Gem_GemLabIsNotAppropriateLevel, "Gem lab is not appropriate level for crafting such gem");
        }

        protected override void PreEdit(UserEditContext user, Input input)
        {
            // The old GemInfo is kept for Undo, because activation swaps in a fresh object that
            // holds only the slot.
            _gemObjInfo = _gemToActivate.GemInfo;
            _gemToActivate.GemInfo = new GemObjInfo { SlotId = input.SlotId };
            user.Gem.Gems.Remove(_gemToActivate);
            user.Gem.ActiveGems.Add(_gemToActivate);
            // Unlike OnChanged, this event carries the affected gem.
            user.Gem.OnStateChanged.Enqueue(_gemToActivate);
        }

        protected override void Undo(UserEditContext user, Input input)
        {
            _gemToActivate.GemInfo = _gemObjInfo;
            user.Gem.Gems.Add(_gemToActivate);
            user.Gem.ActiveGems.Remove(_gemToActivate);
            user.Gem.OnStateChanged.Enqueue(_gemToActivate);
        }
    }
}
