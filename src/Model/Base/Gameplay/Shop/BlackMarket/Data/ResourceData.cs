/*
 * Holds plain serialized data classes describing what black-market items carry. They cover
 * resources with an optional level range, timed resource boosts, speed-up boosts, gem chests, gem
 * removal ranges, VIP activation and VIP points. Each field maps to a one-letter JSON key.
 * Renaming a field leaves the wire format unchanged, but changing a key breaks it.
 */
using Assets.Model.Base.Gameplay.Common;
using Assets.Serialization;
using Assets.Model.Gameplay.Common;

namespace Assets.Model.Base.Gameplay.Shop.BlackMarket.Data
{
    public class ResourceData
    {
        [JsonAttribute("r")]
        public Resources Resources;

        /// <summary>
        /// FromLevel and ToLevel are nullable, so an absent bound can be told apart from zero.
        /// </summary>
        [JsonAttribute("f")]
        public int? FromLevel;

        [JsonAttribute("t")]
        public int? ToLevel;
    }

    public class ResourceBoostData
    {
        [JsonAttribute("r")]
        public Resources Resources;

        [JsonAttribute("d")]
        public double DurationSeconds;
    }

    public class BoostData
    {
        [JsonAttribute("d")]
        public double TimeSeconds;

        [JsonAttribute("p")]
        public double SpeedUpCoeficient;

        [JsonAttribute("s")]
        public bool ApplicableForSupportTroops;
    }

    public class ChestData
    {
        [JsonAttribute("f")]
        public int GemLevelFrom;

        [JsonAttribute("t")]
        public int GemLevelTo;

        [JsonAttribute("c")]
        public int GemCount;
    }

    public class GemRemovalData
    {
        [JsonAttribute("f")]
        public int GemLevelFrom;

        [JsonAttribute("t")]
        public int GemLevelTo;
    }

    public class VipActivatorData
    {
        [JsonAttribute("d")]
        public double DurationSeconds;

        /// <summary>
        /// MinLevel and MaxLevel are nullable, so either level limit can be left out.
        /// </summary>
        [JsonAttribute("l")]
        public int? MinLevel;

        [JsonAttribute("h")]
        public int? MaxLevel;
    }

    public class VipPointsData
    {
        [JsonAttribute("p")]
        public int Points;
    }
}
