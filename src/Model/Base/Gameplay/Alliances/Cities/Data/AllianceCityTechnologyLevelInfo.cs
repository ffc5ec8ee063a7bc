/*
 * Static data for one level of a city technology: its tech-point price, the technologies it
 * requires, its build time, and its percentage bonuses with the troop groups they apply to.
 */
using System.Collections.Generic;
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Alliances.Cities.Data
{
    public class AllianceCityTechnologyLevelInfo
    {
        [JsonAttribute("t")]
        public int AllianceTechPointsPrice;
        [JsonAttribute("r")]
        public List<RequiredCityTechnology> RequiredCityTechnologies;
        [JsonAttribute("u")]
        public double ConstructionSeconds;
        [JsonAttribute("a")]
        public double TroopsAttackBonusPercent;
        [JsonAttribute("d")]
        public double TroopsDefenceBonusPercent;
        [JsonAttribute("m")]
        public double TroopsMovementSpeedBonusPercent;
        [JsonAttribute("c")]
        public double TroopsResourcesConsumptionBonusPercent;
        [JsonAttribute("f")]
        public double InfluenceBonus;
        [JsonAttribute("g")]
        public List<int> AffectedTroopsGroupIds;
    }

    /// <summary>
    /// A requirement that another technology type, given by TypeId, be at least at the stated
    /// Level.
    /// </summary>
    public class RequiredCityTechnology
    {
        [JsonAttribute("i")]
        public int TypeId;
        [JsonAttribute("l")]
        public int Level;
    }
}
