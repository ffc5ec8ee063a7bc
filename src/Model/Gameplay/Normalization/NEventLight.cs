/*
 * Advances resources over the whole interval in one step at fixed rates, with no money-zero
 * splitting or troop disbanding, so money can end negative. Troop upkeep goes only into
 * RealPerHour, and mined amounts only feed the threshold correction, not statistics.
 */
using System;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Users;

namespace Assets.Model.Gameplay.Normalization
{
    public class NEventLight : NEventBase
    {
        public NEventLight(DateTime time) : base(time)
        {
        }

        protected override void NormalizeResources(UserEditContext user, DateTime fromTime, DateTime toTime)
        {
            SectorResources sectorResources = CalculateSectorResources(user, toTime, AppModel.Settings.Features.LocalStorage.Enabled);
            Resources troopsResources = CalculateTroopsResources(user);
            sectorResources.RealPerHour.Add(troopsResources);

            // По временным категориям
            double deltaTimePerHour = (toTime - fromTime).TotalHours;
            var minedResources = new Resources();

            // A zero or negative interval skips accrual but still clamps to limits and refreshes
            // the cache.
            if (deltaTimePerHour > 0)
            {
                UpdateLocalStorages(sectorResources, deltaTimePerHour, minedResources);
                Resources timePeriodMiningResources = Resources.Scale(sectorResources.RealPerHour, deltaTimePerHour);
                user.Resources.Add(timePeriodMiningResources);
                if (timePeriodMiningResources.Money < 0)
                    timePeriodMiningResources.Money = 0;
                minedResources.Add(timePeriodMiningResources);
            }

            ApplyThreshold(user.Resources, sectorResources, minedResources);
            user.Resources.Cache(sectorResources, troopsResources);
        }
    }
}
