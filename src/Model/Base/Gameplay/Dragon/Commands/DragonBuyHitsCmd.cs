/*
 * Buys a full set of dragon hits for gold when the user has none left. Validate rejects the
 * purchase if any hits remain or gold is short, and stores the price; PreEdit spends it, fills the
 * hits to the maximum and clears the refresh timer; Undo restores all three.
 */
using System;
using Assets.Model.Common.Errors;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Network.GameServer;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay;
using Void = Assets.Model.Network.GameServer.Void;

namespace Assets.Model.Base.Gameplay.Dragon.Commands
{
    public class DragonBuyHitsCmd : UserEditCmd<Void>
    {
        private Resources _price;

        /// <summary>
        /// Previous hit count and refresh time, put back by Undo.
        /// </summary>
        private int _prevHits;

        private DateTime? _prevHitsRefreshTime;

        public DragonBuyHitsCmd()
        {
            this.Init("Dragon.BuyHits");
        }

        protected override void Validate(UserReadContext user)
        {
            // Only a count above zero blocks the purchase, so zero or below passes.
            if (user.Dragon.HitsCount > 0)
            {
                throw new ClientLogicException(ErrorCode.Dragon_CannotBuyHits, "User сan not buy hits while he has them more than 0");
            }
            this._price = Resources.FromGoldMoney(AppModel.Settings.Features.Dragon.HitsRefreshPrice);
            if (!user.Resources.IsEnough(this._price))
            {
                throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enough resources to buy hits");
            }
        }

        protected override void PreEdit(UserEditContext user)
        {
            this._prevHits = user.Dragon.HitsCount;
            this._prevHitsRefreshTime = user.Dragon.HitsRefreshTime;
            user.Resources.Substract(this._price);
            user.Dragon.HitsCount = AppModel.Settings.Features.Dragon.MaxHits;
            // Clearing the timer leaves no pending refill for hits that are already at the
            // maximum.
            user.Dragon.HitsRefreshTime = default(DateTime?);
            user.Dragon.OnChanged.Enqueue();
        }

        protected override void Undo(UserEditContext user)
        {
            user.Resources.Add(this._price);
            user.Dragon.HitsCount = this._prevHits;
            user.Dragon.HitsRefreshTime = this._prevHitsRefreshTime;
            user.Dragon.OnChanged.Enqueue();
            return;
        }
    }
}
