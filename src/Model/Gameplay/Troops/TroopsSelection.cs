using System.Collections.Generic;
using System.Linq;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Static;

namespace Assets.Model.Gameplay.Troops
{
    /// <summary>
    /// Parts of a set of troops chosen by what the static data says of each troop type.
    /// </summary>
    public static class TroopsSelection
    {
        /// <summary>
        /// The troops whose type is of the given kind (attacking, defensive, recon).
        /// </summary>
        public static Troops GetTroopsOfKind(this Troops troops, TroopsKindId kind)
        {
            var result = new Troops();
            if (troops.CountByType == null)
                return result;

            foreach (var pair in troops.CountByType)
            {
                var type = StaticData.GetObjectType(pair.Key);
                if (type != null && type.TroopsInfo != null && (kind == TroopsKindId.All || type.TroopsInfo.KindId == kind))
                    result.AddTroops(pair.Key, pair.Value);
            }
            return result;
        }

        /// <summary>
        /// Takes the strategy units out of the troops.
        /// </summary>
        public static void RemoveStrategyTroops(this Troops troops)
        {
            if (troops.CountByType == null)
                return;

            foreach (var typeId in troops.CountByType.Keys.Where(id => ((TroopsTypeId)id).IsStrategyUnit()).ToList())
                troops.CountByType.Remove(typeId);
        }

        /// <summary>
        /// How much of one resource the troops carry: each type's capacity at level 1 raised by its
        /// bonus in percent (by troop type id), times the resource's coefficient (1 when absent).
        /// </summary>
        public static double GetTroopsCapacity(this Troops troops, Dictionary<int, double> bonusByTroopsType,
            ResourceTypeId resourceType, Dictionary<ResourceTypeId, double> coeffs)
        {
            if (troops.CountByType == null)
                return 0;

            double capacity = 0;
            foreach (var pair in troops.CountByType)
            {
                var type = StaticData.GetObjectType(pair.Key);
                if (type == null || type.TroopsInfo == null)
                    continue;

                double bonus;
                if (bonusByTroopsType == null || !bonusByTroopsType.TryGetValue(pair.Key, out bonus))
                    bonus = 0;
                capacity += type.TroopsInfo.GetLevelInfo(1).ResourcesCapacity * pair.Value * (1 + bonus / 100);
            }

            double coeff;
            if (coeffs == null || !coeffs.TryGetValue(resourceType, out coeff))
                coeff = 1;
            return capacity * coeff;
        }
    }
}
