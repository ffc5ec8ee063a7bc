/*
 * Read-only record that pairs a building scene object with its hourly mining amount and its limit,
 * both given as Resources. The constructor stores the references it is given, and the readonly
 * fields cannot be reassigned afterwards.
 */
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Skills;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Static.Data;

namespace Assets.Model.Gameplay.Normalization {
    public class LocalStorageBuilding {
        public readonly SceneObject Building;
        public readonly Resources MiningPerHour;
        public readonly Resources Limit;

        public LocalStorageBuilding(SceneObject building, Resources miningPerHour, Resources limit) {
            Building = building;
            MiningPerHour = miningPerHour;
            Limit = limit;
        }
    }
}
