/*
 * Describes a kind of alliance city technology: its id, localized name and description, optional
 * group, and its levels in order. BuyTechPointsCmd treats the number of LevelInfos entries as the
 * top level and finds the type by Id.
 */
using System.Collections.Generic;
using Assets.Model.Common.Localization;
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Alliances.Cities.Data
{
    public class AllianceCityTechnologyType
    {
        [JsonAttribute("i")]
        public int Id;
        [JsonAttribute("l")]
        public LocalizedText Name;
        [JsonAttribute("d")]
        public LocalizedText Description;
        [JsonAttribute("g")]
        public AllianceCityTechnologyGroupId? GroupId;
        [JsonAttribute("c")]
        public List<AllianceCityTechnologyLevelInfo> LevelInfos;
    }

    /// <summary>
    /// Named integer ids from 1 to 10, one for each attack, defence, speed or consumption bonus
    /// kind.
    /// </summary>
    public class AllianceCityTechId
    {
        public const int ConsumptionBonus = 1;
        public const int UnitSpeed = 2;
        public const int DefenceBonusInfantry = 3;
        public const int DefenceBonusArmoured = 4;
        public const int DefenceBonusArtillery = 5;
        public const int DefenceBonusAir = 6;
        public const int AttackBonusInfantry = 7;
        public const int AttackBonusArmoured = 8;
        public const int AttackBonusArtillery = 9;
        public const int AttackBonusAir = 10;
    }
}
