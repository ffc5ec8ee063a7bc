/*
 * Removes one bonus id from the obtained-bonus list of a points event's state, as an undoable user
 * edit. Validate rejects a missing state, a null list or an absent id with an object-not-found
 * error, so PreEdit can rely on all three. PreEdit records the position it removed from, and Undo
 * reinserts the id there, so Undo needs PreEdit to have run on the same command instance. Both
 * steps enqueue OnChanged with the changed state.
 */
using Assets.Model.Common.Errors;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Network.GameServer;
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Shop.BlackMarket.Commands
{
    /// <summary>
    /// Takes a bonus the user has been shown off the points event's list of obtained bonuses.
    /// </summary>
    public class RemoveBlueLightBonusCmd : UserEditCmd<RemoveBlueLightBonusCmd.Input, Void>
    {
        public class Input
        {
            // The keys are this build's choice (no copy holds them).
            [Json("e")] public long EventId;
            [Json("b")] public BlackMarketItemId BonusId;
        }

        /// <summary>
        /// Set by PreEdit through IndexOf, so when an id appears more than once, only its first
        /// occurrence is removed and later restored.
        /// </summary>
        private int _index;

        public RemoveBlueLightBonusCmd(long eventId, BlackMarketItemId bonusId)
        {
            Init("RemoveBlueLightBonus", new Input { EventId = eventId, BonusId = bonusId });
        }

        protected override void Validate(UserReadContext user, Input input)
        {
            var state = user.Bluelight.GetState(input.EventId);
            if (state == null || state.ObtainedBonusIds == null || !state.ObtainedBonusIds.Contains(input.BonusId))
                throw new ClientLogicException(ErrorCode.Generic_ObjectNotFound, "Bonus not found");
        }

        protected override void PreEdit(UserEditContext user, Input input)
        {
            var state = user.Bluelight.GetState(input.EventId);
            _index = state.ObtainedBonusIds.IndexOf(input.BonusId);
            state.ObtainedBonusIds.RemoveAt(_index);
            user.Bluelight.OnChanged.Enqueue(state);
        }

        protected override void Undo(UserEditContext user, Input input)
        {
            var state = user.Bluelight.GetState(input.EventId);
            state.ObtainedBonusIds.Insert(_index, input.BonusId);
            user.Bluelight.OnChanged.Enqueue(state);
        }
    }
}
