/*
 * Static alliance city configuration: level table, technology types, prices, coefficients, periods
 * and purchasable resource packs. Cache must run after deserialization and before
 * GetTechnologyType or DowngradeLevels are used. It builds the id lookup map and the downgrade
 * level list, which the serializer skips. The remaining methods are lookups: level info by 1-based
 * level, a state band by level, and packs by price and type flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Common.Collections;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay.Alliances.Cities.Data;
using Assets.Model.Base.Gameplay.Common;
using Assets.Serialization;
using Assets.Model.Gameplay.Common;

namespace Assets.Model.Base.Gameplay.Static.Data
{
    public class StaticAllianceCityData
    {
        [JsonAttribute("n")] public LocalizedText DefaultName;
        [JsonAttribute("t")] public List<AllianceCityTechnologyType> TechnologyTypes;
        [JsonAttribute("c")] public List<AllianceCityLevelInfo> CityLevelInfos;
        [JsonAttribute("p")] public Resources RenamePrice;
        [JsonAttribute("b")] public double BonusEffectDelaySeconds;
        [JsonAttribute("dc")] public double DowngradeReturnResourceCoeff;
        [JsonAttribute("duc")] public double DowngradeWhenUpgradeReturnResourcesCoeff;
        [JsonAttribute("pp")] public double AllianceCityProtectionPeriodHours;
        [JsonAttribute("tp")] public double AllianceCityTeleportationPeriodHours;
        [JsonAttribute("dp")] public double DowngradeBlockingPeriodHours;
        [JsonAttribute("s")] public double AllianceCashPriceCrystals;
        [JsonAttribute("h")] public double AllianceTechPointsPriceCrystals;
        [JsonAttribute("m")] public double MinimalAllianceAgeDays;
        [JsonAttribute("bs")] public int CityBlockSize;
        [JsonAttribute("dl")] public int DefaultCityLevel;
        [JsonAttribute("mrc")] public int MemberRequiredCount;
        [JsonAttribute("arp")] public List<AllianceResourcesPack> ResourcePacks;

        /// <summary>
        /// Built by Cache. Until then GetTechnologyType dereferences null.
        /// </summary>
        [JsonSkip] private Dictionary<int, AllianceCityTechnologyType> _techTypeById;
        /// <summary>
        /// Distinct non-zero MinDowngradeLevel values, in the order they first appear in
        /// CityLevelInfos.
        /// </summary>
        [JsonSkip] public List<int> DowngradeLevels;

        public void Cache()
        {
            // Missing TechnologyTypes gives an empty map, while duplicate technology ids make
            // ToDictionary throw.
            _techTypeById = TechnologyTypes != null
                ? TechnologyTypes.ToDictionary(t => t.Id, t => t)
                : new Dictionary<int, AllianceCityTechnologyType>();

            DowngradeLevels = new List<int>();
            // Unlike TechnologyTypes, CityLevelInfos has no null guard, so it must be present when
            // Cache runs.
            foreach (var info in CityLevelInfos)
            {
                if (info.MinDowngradeLevel != 0 && !DowngradeLevels.Contains(info.MinDowngradeLevel))
                {
                    DowngradeLevels.Add(info.MinDowngradeLevel);
                }
            }
        }

        public AllianceCityLevelInfo GetCityLevelInfo(int level)
        {
            var index = level - 1;
            // Levels are 1-based. With 10 entries, level 10 reads index 9, and level 0 or level 11
            // returns null.
            return 0 > index || index >= CityLevelInfos.Count ? null : CityLevelInfos[index];
        }

        public AllianceCityTechnologyType GetTechnologyType(int id)
        {
            AllianceCityTechnologyType tech;
            _techTypeById.TryGetValue(id, out tech);
            return tech;
        }

        public int GetCityStateByLevel(int level)
        {
            // Maps levels to states 0 to 3 in fixed ranges: 0–4, 5–8, 9–12 and 13–16. Level 7
            // gives 1, and anything else, including negatives and levels above 16, gives 4.
            if (level >= 0 && level <= 4)
            {
                return 0;
            }

            if (level >= 5 && level <= 8)
            {
                return 1;
            }

            if (level >= 9 && level <= 12)
            {
                return 2;
            }

            if (level >= 13 && level <= 16)
            {
                return 3;
            }

            return 4;
        }

        public AllianceResourcesPack GetResourcePack(Resources price, int type)
        {
            // Needs an exact match on both pack type and price. Returns null when there are no
            // packs or none match.
            return ResourcePacks.IsNullOrEmpty()
                ? null
                : ResourcePacks.FirstOrDefault(rp => (int) rp.GetPackType() == type && rp.Price.Equals(price));
        }

        private List<AllianceResourcesPack> GetResourcePacksByType(AllianceResourcePackType type)
        {
            return ResourcePacks.IsNullOrEmpty()
                ? null
                : ResourcePacks.Where(rp => (rp.GetPackType() & type) == type).ToList();
        }

        public List<AllianceResourcesPack> GetTechPointsPacks()
        {
            return GetResourcePacksByType(AllianceResourcePackType.TechPoints);
        }

        public List<AllianceResourcesPack> GetCashPacks()
        {
            return GetResourcePacksByType(AllianceResourcePackType.Cash);
        }
    }
}
