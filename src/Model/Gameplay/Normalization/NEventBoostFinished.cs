/*
 * Ends a resource mining boost once resources are advanced to its end time. A money-type boost
 * with auto-renewal is extended and charged if affordable; otherwise it is removed and
 * auto-renewal is switched off. Any other boost, or one without auto-renewal, is simply removed.
 * Each removal queues the boosts-changed event.
 */
using System;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Users;

namespace Assets.Model.Gameplay.Normalization
{
    public class NEventBoostFinished : NEvent
    {
        private readonly ResourceMiningBoost _miningBoost;
        
        public NEventBoostFinished(ResourceMiningBoost miningBoost, DateTime time) : base(time)
        {
            _miningBoost = miningBoost;
        }

        protected override void PostProcess(UserEditContext user, DateTime fromTime)
        {
            var userConstructionData = user.ConstructionData;
            ResourceMiningBoostType rmbt = StaticData.GetResourceMiningBoostType(_miningBoost.TypeId, _miningBoost.BoostPercentage);
            if (userConstructionData.ResourceMiningBoostAutoRenewal && rmbt.BoostTypeId == BoostTypeId.ResourcesMoney)
            {   // Проверим ресурсы и уменьшим их
                if (user.Resources.IsEnough(rmbt.Price))
                {
                    // The new end counts from the old Until, not from processing time, so renewals
                    // chain end to end.
                    _miningBoost.Until += TimeSpan.FromHours(rmbt.Period);
                    user.Resources.Substract(rmbt.Price);
                }
                else
                {   // Отменим бустер
                    userConstructionData.ResourceMiningBoosts.Remove(_miningBoost);
                    userConstructionData.ResourceMiningBoostAutoRenewal = false;
                    user.Construction.ResourceMiningBoostsChanged.Enqueue();
                }
            } else
            {
                userConstructionData.ResourceMiningBoosts.Remove(_miningBoost);
                user.Construction.ResourceMiningBoostsChanged.Enqueue();
            }
        }
    }
}
