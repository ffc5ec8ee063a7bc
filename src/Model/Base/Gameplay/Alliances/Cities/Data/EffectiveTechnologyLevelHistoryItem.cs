using System;
using System.Collections.Generic;
using Assets.Model.Gameplay.Static;
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Alliances.Cities.Data
{
    /// <summary>
    /// The city technology levels that took effect at Date, by technology type id.
    /// </summary>
    public class EffectiveTechnologyLevelHistoryItem
    {
        [JsonAttribute("d")] public DateTime Date;
        [JsonAttribute("l")] public Dictionary<int, int> LevelsByTypeId;

        /// <summary>
        /// Sums the troops' resources consumption bonus of every technology at its level here.
        /// </summary>
        public double GetConsumptionBonus()
        {
            if (LevelsByTypeId == null)
                return 0;

            var result = 0.0;
            foreach (var pair in LevelsByTypeId)
            {
                var type = StaticData.Current.AllianceCityData.GetTechnologyType(pair.Key);
                if (type == null || pair.Value < 1 || pair.Value > type.LevelInfos.Count)
                    continue;
                result += type.LevelInfos[pair.Value - 1].TroopsResourcesConsumptionBonusPercent;
            }
            return result;
        }
    }
}
