/*
 * Removes finished effects locally before the server replies and keeps the removed items so Undo
 * can restore them. Both steps queue OnEffectsChanged.
 */
using System.Collections.Generic;
using Assets.Model.Gameplay;
using Assets.Model.Network.GameServer;

namespace Assets.Model.Base.Gameplay.Effects.Commands
{
    /// <summary>
    /// Drops the user's finished effects locally at once; the server does the same.
    /// </summary>
    public class RemoveFinishedStatesCmd : UserEditCmd<Void>
    {
        /// <summary>
        /// Filled by PreEdit; Undo relies on it, so Undo must follow PreEdit.
        /// </summary>
        private List<EffectItem> _removed;

        public RemoveFinishedStatesCmd()
        {
            Init("Effect.RemoveFinishedStates");
        }

        protected override void PreEdit(UserEditContext user)
        {
            _removed = user.Effect.RemoveFinishedStates();
            user.Effect.OnEffectsChanged.Enqueue();
        }

        protected override void Undo(UserEditContext user)
        {
            user.Effect.RestoreEffects(_removed);
            user.Effect.OnEffectsChanged.Enqueue();
        }
    }
}
