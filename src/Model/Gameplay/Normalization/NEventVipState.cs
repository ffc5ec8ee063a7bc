/*
 * Handles VIP expiry at the state's end time. If renewal is requested and affordable, the active
 * state is extended by the activator's duration and paid for. Otherwise the state is cleared, the
 * VIP robbery bonus may be withdrawn, and acceleration is recalculated.
 */
namespace Assets.Model.Gameplay.Normalization
{
    using System;
    using Shop.BlackMarket.Data;
    using Static;
    using Vip.Data;

    public class NEventVipState : NEvent
    {
        public NEventVipState(VipState state) :
            base(state.EndTime)
        {
        }

        protected override void PostProcess(UserEditContext user, DateTime fromTime)
        {
            var vipState = user.Vip.ActiveState;
            BlackMarketItem blackMarketItem = StaticData.Current.BlackMarketData.GetType(vipState.ActivatorId);

            // Renewal needs the Continue flag and a priced activator; when the user cannot pay, a
            // failure message is sent and control falls through to expiry.
            if (vipState.Continue && blackMarketItem != null && blackMarketItem.Price != null)
            {
                var activatorId = blackMarketItem.Id;
                
                if (!user.Resources.IsEnough(blackMarketItem.Price))
                {
                    user.Messages.VipStatusContinued(activatorId, false);
                }
                else
                {
                    // The new period starts exactly where the old one ended, so there is no gap in
                    // VIP time.
                    vipState.StartTime = vipState.EndTime;
                    vipState.EndTime = vipState.StartTime.AddSeconds(blackMarketItem.VipActivatorData.DurationSeconds);
                    user.Resources.Substract(blackMarketItem.Price);
                    user.Messages.VipStatusContinued(activatorId, true);
                    return;
                }
            }

            if (AppModel.Settings.Features.IsCheatGrabFixed)
            {
                var vipLvlInfo = StaticData.Current.VipData.GetVipLevelInfo(user.Vip.VipLevel);
                if (vipLvlInfo.RobberyCountBonus != 0)
                {
                    // The bonus is read while ActiveState is still set, before it is cleared.
                    var bonus = user.Vip.GetRobberyCounterBonus();
                    user.Vip.ActiveState = null;
                    user.Units.DecRobberyCounter(fromTime, bonus);
                }
            }

            user.Vip.ActiveState = null;
            user.ConstructionData.UpdateAcceleration(user, Time);
        }
    }
}
