/*
 * Breaks an active gem: Validate finds it among the active gems and keeps it for PreEdit and Undo.
 * PreEdit drops it from ActiveGems and returns it to the Gems list only when low-level extraction
 * is enabled and its level is at or below the configured threshold; otherwise it leaves both
 * lists. Undo reverses this using the same settings test.
 */
using Assets.Model.Base.Common.Analytics;
using Assets.Model.Common.Errors;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Network.GameServer;
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Gems.Commands
{
    public class BreakGemCmd : UserEditCmd<BreakGemCmd.Input, Void>
    {
        public class Input
        {
            [Json("i")] public long GemId;
        }


        public BreakGemCmd(long gemId) {
            EventCategory = EventCategory.Gems;
            Init("BreakGem", new Input {GemId = gemId});
        }

        private SceneObject _gemToBreak;

        protected override void Validate(UserReadContext user, Input input) {
            _gemToBreak = user.Gem.GetActive(input.GemId);
            if (_gemToBreak == null)
                throw new ClientLogicException(ErrorCode.Gem_NoSuchActiveGem, "There is no such active gem");
        }

        protected override void PreEdit(UserEditContext user, Input input) {
            user.Gem.ActiveGems.Remove(_gemToBreak);

            // With the threshold at 2, a level 2 gem goes back to Gems, while a level 3 gem ends
            // up in neither list.
            if (AppModel.Settings.Features.Unit.LowLevelGemsExtractEnabled &&
                _gemToBreak.Level <= AppModel.Settings.Features.Unit.LowGemsExtractLevel) {
                user.Gem.Gems.Add(_gemToBreak);
            }
            user.Gem.OnChanged.Enqueue();
        }

        protected override bool Undo(UserEditContext user, Input input) {
            user.Gem.ActiveGems.Add(_gemToBreak);
            if (AppModel.Settings.Features.Unit.LowLevelGemsExtractEnabled &&
                _gemToBreak.Level <= AppModel.Settings.Features.Unit.LowGemsExtractLevel) {
                user.Gem.Gems.Remove(_gemToBreak);
            }
            user.Gem.OnChanged.Enqueue();
            return false;
        }
    }
}
