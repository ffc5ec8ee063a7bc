/*
 * A plain container for a sector's resource figures: limits, hourly rates with and without
 * storage, building consumption and local storage buildings.
 */
namespace Assets.Model.Gameplay.Normalization
{
    using System.Collections.Generic;
    using Common;

    public class SectorResources
    {
        public Resources Limit;
        public Resources MiningPerHour;
        public Resources RealPerHour;
        public Resources RealPerHourWithoutStorage;
        public Resources BuildingConsumption;

        public List<LocalStorageBuilding> LocalStorageBuildings;
    }
}
