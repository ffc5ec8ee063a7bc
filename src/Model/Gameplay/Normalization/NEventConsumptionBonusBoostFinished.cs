/*
 * Ends a consumption bonus boost once resources are advanced to its end time. With auto-renewal,
 * the boost is extended and charged when affordable; otherwise it is removed and auto-renewal is
 * turned off. Without auto-renewal it is removed. Unlike the mining boost handler, renewal applies
 * to every boost type and no change event is queued.
 */
using System;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Users;

namespace Assets.Model.Gameplay.Normalization
{
    public class NEventConsumptionBonusBoostFinished : NEvent
    {
        private readonly ResourceConsumptionBonusBoost _consumptionBoost;
        public NEventConsumptionBonusBoostFinished(ResourceConsumptionBonusBoost consumptionBoost, DateTime time) : base(time)
        {
            _consumptionBoost = consumptionBoost;
        }

        protected override void PostProcess(UserEditContext user, DateTime fromTime)
        {
            var userConstructionData = user.ConstructionData;
            ResourceConsumptionBonusBoostType rcbbt =
                StaticData.GetResourceConsumptionBonusBoostType(_consumptionBoost.TypeId,
                    _consumptionBoost.BoostPercentage);
            if (userConstructionData.ResourceConsumptionBonusBoostAutoRenewal)
            {
                // Проверим ресурсы и уменьшим их
                if (user.Resources.IsEnough(rcbbt.Price))
                {
                    // Extension counts from the old Until, so renewals chain end to end.
                    _consumptionBoost.Until += TimeSpan.FromHours(rcbbt.Period);
                    user.Resources.Substract(rcbbt.Price);
                }
                else
                {
                    // Отменим бустер
                    userConstructionData.ResourceConsumptionBonusBoosts.Remove(_consumptionBoost);
                    userConstructionData.ResourceConsumptionBonusBoostAutoRenewal = false;
                }
            }
            else
            {
                userConstructionData.ResourceConsumptionBonusBoosts.Remove(_consumptionBoost);
            }
        }
    }
}
