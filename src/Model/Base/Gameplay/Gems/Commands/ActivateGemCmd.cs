/*
 * Activates a gem by placing it in a given slot, after Validate checks that the gem exists, that a
 * slot is free, that neither the slot nor the gem's type is already taken, and that the building
 * of type 151 allows the gem's level. Validate stores the gem in a field, so it must run before
 * PreEdit and Undo, which both read that field. PreEdit keeps the old GemInfo and gives the gem a
 * new one carrying the slot before calling Activate. Undo restores that GemInfo and calls
 * Deactivate.
 */
using System;
using System.Linq;
using Assets.Model.Base.Common.Analytics;
using Assets.Model.Common.Errors;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjects.Info;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Network.GameServer;
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Gems.Commands
{
    public class ActivateGemCmd : UserEditCmd<ActivateGemCmd.Input, Void>
    {
        public class Input
        {
            [Json("g")] public long GemId;
            [Json("s")] public int SlotId;
        }

        public ActivateGemCmd(long gemId, int slotId) {
            EventCategory = EventCategory.Gems;
            Init("ActivateGem", new Input {GemId = gemId, SlotId = slotId});
        }

        private SceneObject _gemToActivate;
        /// <summary>
        /// GemInfo from before PreEdit; Undo puts this same object back.
        /// </summary>
        private GemObjInfo _gemObjInfo;

        /// <summary>
        /// A null Gems list is treated the same as a gem that is not found.
        /// </summary>
        protected override void Validate(UserReadContext user, Input input) {
            _gemToActivate = user.Gem.Gems != null ? user.Gem.Gems.Get(input.GemId) : null;
            if (_gemToActivate == null)
                throw new ClientLogicException(ErrorCode.Gem_GemNotFound, "Gem is not found");

            if (user.Gem.ActiveGems != null) {
                // Capacity is three, or ActiveGemsCount if that is lower: with ActiveGemsCount 2
                // and two gems already active, activation fails.
                if (user.Gem.ActiveGems.Count >= 3 ||
                    (user.Gem.ActiveGemsCount != null && user.Gem.ActiveGems.Count >= user.Gem.ActiveGemsCount.Value)) {
                    throw new ClientLogicException(ErrorCode.Gem_NoFreeGemSlots,
                        "There is no free slot for active gems");
                }
                // Both clash checks, like the capacity check, are skipped when ActiveGems is null.
                if (user.Gem.ActiveGems.Any(g => g.GemInfo.SlotId == input.SlotId) ||
                    user.Gem.ActiveGems.Any(g => g.TypeId == _gemToActivate.TypeId))
                    throw new ClientLogicException(ErrorCode.Gem_CannotSetGemIntoSlot,
                        "Can not set gem to given slot");
            }

            SceneObject gemLabObj = user.Sector.GetBuildingByType(151);
            if (gemLabObj == null)
                throw new ClientLogicException(ErrorCode.Gem_GemLabIsNotAppropriateLevel,
                    "Gem lab not found. Built it.");
            var gemCraftLimit = gemLabObj.Type.BuildingInfo.GetLevelInfo(gemLabObj.Level).GemCraftLevelLimit;
            // A null cap means no limit; otherwise a level 4 gem passes a cap of 4 but fails a cap
            // of 3.
            if (gemCraftLimit != null && _gemToActivate.Level > gemCraftLimit.Value)
                throw new ClientLogicException(ErrorCode.Gem_GemLabIsNotAppropriateLevel,
                    "Gem lab is not appropriate level for crafting such gem");
        }

        protected override void PreEdit(UserEditContext user, Input input) {
            _gemObjInfo = _gemToActivate.GemInfo;
            // A fresh GemObjInfo leaves the saved one unchanged for Undo.
            _gemToActivate.GemInfo = new GemObjInfo {SlotId = input.SlotId};
            user.Gem.Activate(_gemToActivate);
        }

        protected override void Edit(UserEditContext user, Input input, Void output) {
            user.Notifications.GemActivated();
        }

        protected override void EditOnFullUserRefresh(UserEditContext user, Input input, Void output) {
            Edit(user, input, output);
        }

        protected override bool Undo(UserEditContext user, Input input) {
            _gemToActivate.GemInfo = _gemObjInfo;
            user.Gem.Deactivate(_gemToActivate);
            return false;
        }
    }
}
