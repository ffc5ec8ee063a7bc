using System;
using System.Globalization;
using System.Linq;
using Assets.Model.Gameplay.Login;
using Assets.Serialization;
using UnityEngine;

namespace Assets.Model.Common.Settings
{
    /// <summary>
    /// Enabled is true only when a "local_storage" sign-in parameter is present; otherwise every
    /// field keeps its default of false or 0.
    /// </summary>
    public class LocalStorageSettings
    {
        public bool Enabled;
        public double LocalStorageFactor;
        public double MinimumCollectionIntervalMinutes;
    }

    public class AllianceSettings
    {
        public bool InfluenceEnabled;
    }

    public class RateSettings
    {
        public bool Enabled;
        public int RateLevel;
    }

    /// <summary>
    /// Built once from the sign-in result. Most flags are true only when a parameter string exactly
    /// equal to the named key is present in SignInParameters.
    /// </summary>
    public class FeatureSettings
    {
        public LocalStorageSettings LocalStorage;
        public UnitSettings Unit;
        public BlackMarketSettings BlackMarket;
        public AllianceSettings Alliance;
        public RateSettings Rate;

        public bool ConsumptionBoostsEnabled;
        public bool SkillsEnabled;
        public bool DefenderLimitEnabled;
        public bool VipEnabled;

        public bool IsCheatGrabFixed;
        public bool TowersEnabled;
        public bool ViralityEnabled;
        public bool StoryRaidsEnabled;
        public bool FilterTopAchievements;

        /// <summary>
        /// SignInParameters must be non-null, or the first Contains call throws.
        /// </summary>
        public FeatureSettings(SignInResultDto dto)
        {
            LocalStorage = BuildLocalStorageSettings(dto);
            Unit = BuildUnitSettings(dto);
            BlackMarket = BuildBlackMarketSettings(dto);
            Rate = BuildRateSettings(dto);
            Alliance = new AllianceSettings
            {
                InfluenceEnabled = dto.SignInParameters.Contains("influence_enabled")
            };
            SkillsEnabled = dto.SignInParameters.Contains("skill_tree_enabled");
            DefenderLimitEnabled = dto.SignInParameters.Contains("defender_limit_enabled");
            ConsumptionBoostsEnabled = dto.SignInParameters.Contains("consumption_boosts_enabled");
            VipEnabled = dto.SignInParameters.Contains("vip");
            // The key is spelled "filter_top_acievements" and must match the server's string
            // exactly as written.
            FilterTopAchievements = dto.SignInParameters.Contains("filter_top_acievements");
            IsCheatGrabFixed = dto.SignInParameters.Contains("cheatgrab_fixed");
            TowersEnabled = dto.SignInParameters.Contains("towers_enabled");
            ViralityEnabled = dto.SignInParameters.Contains("has_virality");
            StoryRaidsEnabled = dto.SignInParameters.Contains("story_raid_locations_enabled");
        }

        private BlackMarketSettings BuildBlackMarketSettings(SignInResultDto dto)
        {
            return new BlackMarketSettings
            {
                SellBlackCrystals = dto.SignInParameters.Contains("skill_point_black_cristal_enabled"),
                SellNearestNeededDrawings = dto.SignInParameters.Contains("sell_nearest_needed_drawings")
            };
        }

        /// <summary>
        /// Expects an entry like "local_storage:1.5;30", which gives a factor of 1.5 and an
        /// interval of 30 minutes. Only the first entry containing "local_storage" is used.
        /// </summary>
        private static LocalStorageSettings BuildLocalStorageSettings(SignInResultDto dto)
        {
            LocalStorageSettings settings = new LocalStorageSettings();

            foreach (string property in dto.SignInParameters)
            {
                // A null entry throws here, because this loop does not skip nulls.
                if (property.Contains("local_storage"))
                {
                    settings.Enabled = true;
                    // An entry with no ':' or no ';' throws IndexOutOfRangeException, and a
                    // non-numeric part throws FormatException. Either one aborts the whole
                    // constructor.
                    var values = property.Split(':')[1].Split(';');
                    settings.LocalStorageFactor = float.Parse(values[0], CultureInfo.InvariantCulture);
                    settings.MinimumCollectionIntervalMinutes = int.Parse(values[1], CultureInfo.InvariantCulture);
                    break;
                }
            }
            return settings;
        }

        /// <summary>
        /// Expects "min_rate_level:N". Null entries are skipped, and only the first match is used.
        /// </summary>
        private static RateSettings BuildRateSettings(SignInResultDto dto)
        {
            RateSettings settings = new RateSettings();
            foreach (string property in dto.SignInParameters.Where(propery => (propery != null) && propery.Contains("min_rate_level")))
            {
                settings.Enabled = true;
                var values = property.Split(':');
                // With no ':' the rate stays enabled and RateLevel stays 0.
                if (values.Length > 1)
                {
                    // If parsing fails, TryParse sets RateLevel to 0 and the rate is disabled.
                    if (!int.TryParse(values[1], out settings.RateLevel))
                    {
                        settings.Enabled = false;
                    }
                }

                break;
            }
            return settings;
        }

        /// <summary>
        /// Returns the Json after the first ':' of the first entry containing "us", or null if no
        /// entry matches. Callers must handle a null Unit.
        /// </summary>
        private static UnitSettings BuildUnitSettings(SignInResultDto dto)
        {
            foreach (string propery in dto.SignInParameters)
            {
                if (propery.Contains("us"))
                {
                    // With no ':' the index is -1, so Substring(0) passes the whole entry to the
                    // Json parser.
                    int index = propery.IndexOf(':');
                    string json = propery.Substring(index + 1);
                    return JsonC.FromJsonStr<UnitSettings>(json);
                }
            }

            return null;
        }
    }
}
