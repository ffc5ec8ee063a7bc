/*
 * Static data for one alliance city level: the cash and hours an upgrade takes, optional emitter
 * and rank requirements, downgrade requirements, and an influence bonus. BuyCashCmd reads
 * UpgradePriceCash of the next level as the cash the city has to reach.
 */
using System.Collections.Generic;
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Alliances.Cities.Data
{
    public class AllianceCityLevelInfo
    {
        [JsonAttribute("c")]
        public double UpgradePriceCash;
        [JsonAttribute("t")]
        public double UpgradeTimeHrs;

        [JsonAttribute("e")]
        public int? RequiredEmittersCount;
        [JsonAttribute("l")]
        public int? RequiredEmittersMinLevel;
        [JsonAttribute("r")]
        public int? RequiredAllianceRank;

        [JsonAttribute("d")]
        public Dictionary<int, int> RequiredDowngrades;
        [JsonAttribute("g")]
        public int MinDowngradeLevel;

        [JsonAttribute("i")]
        public int StaticInfluenceBonus;
    }
}
