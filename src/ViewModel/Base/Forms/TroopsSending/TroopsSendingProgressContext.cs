/*
 * Narrows the dynamic mine progress computed by the base context to the load that the troops
 * staying at the mine can carry. Set stores the staying troops first and then hands the location
 * to the base Set. The override therefore sees the troops whenever the base asks for progress
 * parameters.
 */
using System;
using System.Collections.Generic;
using Assets.Model;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Locations;
using Assets.Model.Gameplay.Troops;
using Assets.ViewModel.Base.Forms.CommandCenter.Locations;
using Assets.ViewModel.Common.Misc;

namespace Assets.ViewModel.Base.Forms.TroopsSending
{
    /// <summary>
    /// Mining progress of the player's dynamic mine while troops are sent back from it: the
    /// mine's progress as the troops that stay there could carry it.
    /// </summary>
    public class TroopsSendingProgressContext : DynamicMineProgressContext
    {
        private Troops _stayingTroops;

        public void Set(UserReadContext user, UserRef<Location> locationRef, Dictionary<int, long> stayingTroops)
        {
            _stayingTroops = TroopsSendingHelper.GetTroops(stayingTroops);
            Set(locationRef);
        }

        protected override void GetProgressParameters(UserReadContext user, out double collectedResources, out double limitResources, out float progressValue)
        {
            base.GetProgressParameters(user, out collectedResources, out limitResources, out progressValue);
            var location = LocationRef.IsNull ? null : LocationRef.Get(user);
            // Without a location or staying troops, the base values pass through unchanged, and
            // Capacity and CollectedResources are not rewritten here.
            if (location == null || _stayingTroops == null) return;

            var mineData = location.GameData.MineData;
            // A mine with no resource type is counted as Money for the capacity.
            var stayingCapacity = _stayingTroops.GetTroopsCapacity(mineData.DynamicMineData.CapacityBonusByTroopsTypeId,
                mineData.ResourceTypeId ?? ResourceTypeId.Money, AppModel.Settings.Features.DynamicMines.GetDynamicMinesResourcesCoeffs());
            // Example: the base gives a limit of 1000 and 800 collected, and the staying troops
            // carry 500. The limit then becomes 500, collected becomes 500 and progress 1.0. A
            // zero limit gives progress 0 instead of dividing.
            limitResources = Math.Min(limitResources, stayingCapacity);
            collectedResources = Math.Min(collectedResources, limitResources);
            progressValue = limitResources > 0 ? (float)(collectedResources / limitResources) : 0f;
            Capacity.Set((int)limitResources);
            CollectedResources.Set((int)collectedResources);
        }
    }
}
