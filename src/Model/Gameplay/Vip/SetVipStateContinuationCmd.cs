/*
 * Server command that turns continuation of the user's active VIP period on or off. Validate
 * checks the preconditions, PreEdit applies the flag, and Undo restores it.
 */
using System;
using Assets.Model.Common.Errors;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Static;
using Assets.Model.Network.GameServer;
using Void = Assets.Model.Network.GameServer.Void;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Vip
{
    public class SetVipStateContinuationCmd : UserEditCmd<SetVipStateContinuationCmd.Input, Void>
    {
        private bool _prevState;


        public SetVipStateContinuationCmd(bool enabled)
        {
            Init("EnableVipStateContinuation", new Input { Enabled = enabled });
        }

        protected override void Validate(UserReadContext user, Input input)
        {
            // Both checks raise the same error code. There must be VIP data with an active state,
            // and that state's activator must be a black market item with a price.
            if (!user.Vip.HasData || user.Vip.ActiveState == null)
                throw new ClientLogicException(ErrorCode.Vip_ThereIsNoActiveState, "There are no active state");

            var id = user.Vip.ActiveState.ActivatorId;
            var item = StaticData.Current.BlackMarketData.GetType(id);

            if (item == null || item.Price == null)
                throw new ClientLogicException(ErrorCode.Vip_ThereIsNoActiveState, "The item is bonus");
        }

        protected override void PreEdit(UserEditContext user, Input input)
        {
            // The previous flag is kept on this instance, so Undo must run on the same command
            // object that ran PreEdit.
            _prevState = user.Vip.ActiveState.Continue;
            user.Vip.ActiveState.Continue = input.Enabled;
        }

        protected override void Undo(UserEditContext user, Input input)
        {
            user.Vip.ActiveState.Continue = _prevState;
        }

        public class Input
        {
            [Json("e")]
            public bool Enabled;
        }
    }
}
