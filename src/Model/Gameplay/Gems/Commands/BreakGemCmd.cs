/*
 * Takes an active gem out of play. When the low-level extraction feature is on and the gem is
 * level 4 or lower, the gem returns to the inactive list instead of being dropped. Validate stores
 * the gem that PreEdit and Undo then use.
 */
using Assets.Model.Common.Analytics;
using Assets.Model.Common.Errors;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Static;
using Assets.Model.Network.GameServer;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Gems.Commands
{
    public class BreakGemCmd : UserEditCmd<BreakGemCmd.Input, Void>
    {
        public class Input
        {
            [Json("i")]
            public long GemId;
        }

        private SceneObject _gemToBreak;

        public BreakGemCmd(long gemId)
        {
            EventCategory = EventCategory.Gems;
            Init("BreakGem", new Input {GemId = gemId });
        }

        protected override void Validate(UserReadContext user, Input input)
        {
            _gemToBreak = user.Gem.GetActive(input.GemId);
            if (_gemToBreak == null)
                throw new ClientLogicException(ErrorCode.Gem_NoSuchActiveGem, "There is no such active gem");
        }

        protected override void PreEdit(UserEditContext user, Input input)
        {
            user.Gem.ActiveGems.Remove(_gemToBreak);
            // e.g. with the feature on, a level 4 gem is kept and a level 5 gem is dropped.
            if (AppModel.Settings.Features.Unit.LowLevelGemsExtractEnabled && _gemToBreak.Level <= 4)
                user.Gem.Gems.Add(_gemToBreak);
            user.Gem.OnChanged.Enqueue();
        }

        protected override void Undo(UserEditContext user, Input input)
        {
            user.Gem.ActiveGems.Add(_gemToBreak);
            // Repeats PreEdit's condition so that the inactive list is cleaned up in the same case
            // in which PreEdit added the gem.
            if (AppModel.Settings.Features.Unit.LowLevelGemsExtractEnabled && _gemToBreak.Level <= 4)
                user.Gem.Gems.Remove(_gemToBreak);
            user.Gem.OnChanged.Enqueue();
        }
    }
}
