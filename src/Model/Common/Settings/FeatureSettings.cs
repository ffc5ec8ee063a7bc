/*
 * Turns the sign-in parameter list of a SignInResultDto into typed feature switches and settings
 * sections. The FeatureSettings constructor reads dto.SignInParameters once. Most flags are true
 * only when an exact string is in the list, a few are true unless a disabling string is present,
 * and the rest come from "key:value" entries through small helper parsers. Those helpers differ in
 * how they match a key (exact prefix with ':' or a substring anywhere) and in what they return
 * when it is absent: 0, 5, null, an empty section or a disabled one.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Common.Settings;
using Assets.Model.Base.Gameplay.Dragon.Data;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Login;
using Assets.Serialization;
using UnityEngine;

namespace Assets.Model.Common.Settings
{
    /// <summary>
    /// Filled by BuildLocalStorageSettings from a "local_storage" entry; all fields stay false or 0
    /// when that entry is absent.
    /// </summary>
    public class LocalStorageSettings
    {
        public bool Enabled;
        public double LocalStorageFactor;
        public double MinimumCollectionIntervalMinutes;
    }

    /// <summary>
    /// Set only from the exact "influence_enabled" entry in the constructor.
    /// </summary>
    public class AllianceSettings
    {
        public bool InfluenceEnabled;
    }

    /// <summary>
    /// Filled by BuildRateSettings; Enabled with RateLevel 0 can mean the entry had no ':' part.
    /// </summary>
    public class RateSettings
    {
        public bool Enabled;
        public int RateLevel;
    }

    /// <summary>
    /// Each section below is read from a sign-in parameter "key:{json}", like UnitSettings; when
    /// the parameter is missing the section keeps its defaults (switched off).
    /// </summary>
    public class DragonSettings
    {
        [Json("e")] public bool Enabled;
        [Json("l")] public bool ActiveAbilitiesLimitEnabled;
        [Json("i")] public bool AbilityInstantEnabled;
        [Json("h")] public int MaxHits;
        [Json("p")] public double HitsRefreshPrice;
        [Json("t")] public double HitsRefreshTimeInHours;
        [Json("f")] public int MaxFightsPerDay;
        [Json("a")] public int MaxActivationPerDay;
        [Json("m")] public int MaxActiveAbilitiesCount;
        [Json("v")] public int MaxActiveVipAbilitiesCount;
        [Json("c")] public double MonsterLastHitPowerCoef;
        [Json("g")] public double MonsterMaxHealth;
        [Json("r")] public double RenamePrice;
        [Json("x")] public double AbilityExpirationTimeInHours;
        [Json("n")] public int AbilityCancellationPerionInMinutes;
        /// <summary>
        /// A list left out of the JSON, or a missing "dragon_settings" entry, leaves this null
        /// rather than empty.
        /// </summary>
        [Json("s")] public List<Hit> FirstFightHitListTemplate;
    }

    public class SectorTeleportationSettings
    {
        [Json("r")] public double RegularTeleportationDelayDays;
        [Json("n")] public double RandomTeleportationDelayDays;
    }

    public class AggressivesPackSettings
    {
        [Json("e")] public bool Enabled;
        [Json("m")] public int AdditionalPaymentMinutes;
    }

    public class GlobalMessageShowModeSettings
    {
        [Json("d")] public bool DisablePromoIfMessageExist;
        // Keys chosen in the style of the sibling keys; no copy shows them.
        [Json("i")] public Assets.Model.Gameplay.Messages.Data.GlobalMessageShowModeId Id;
        [Json("l")] public int MinLevel;
        [Json("r")] public int DaysAfterRegistration;
    }

    public class TechnologySettings
    {
        [Json("d")] public bool TechnologyDoubleQueueEnabled;
    }

    public class MessagesSettings
    {
        [Json("x")] public bool ExternalStorageEnabled;
    }

    public class DynamicMinesSettings
    {
        [Json("e")] public bool Enabled;
        [Json("d")] public double MiningDelayHours;
        [Json("i")] public double FreeMineInactivityTimeoutHours;
        [Json("o")] public int OccupiedMinesLimit;
        /// <summary>
        /// May be null after parsing when "c" is absent; read it through
        /// GetDynamicMinesResourcesCoeffs.
        /// </summary>
        [Json("c")] public Dictionary<ResourceTypeId, double> ResourcesCoeffs;

        /// <summary>
        /// These getters return the raw fields, so a missing section gives 0 for each.
        /// </summary>
        public double GetMiningDelayHours() { return MiningDelayHours; }
        public double GetFreeMineInactivityTimeoutHours() { return FreeMineInactivityTimeoutHours; }
        public int GetOccupiedMinesLimit() { return OccupiedMinesLimit; }

        public Dictionary<ResourceTypeId, double> GetDynamicMinesResourcesCoeffs()
        {
            // On first call with nothing parsed, this creates and stores an empty dictionary. The
            // same instance comes back afterwards, so entries added to it persist.
            return ResourcesCoeffs ?? (ResourcesCoeffs = new Dictionary<ResourceTypeId, double>());
        }
    }

    /// <summary>
    /// Unit is null when BuildUnitSettings finds no entry; LocalStorage, BlackMarket, Rate,
    /// Alliance and Inventory are always new objects.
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

        public DragonSettings Dragon;
        public InventorySettings Inventory;
        public SectorTeleportationSettings SectorTeleportation;
        public AggressivesPackSettings AggressivePacks;
        public GlobalMessageShowModeSettings GlobalMessageShowMode;
        public DynamicMinesSettings DynamicMines;
        public TechnologySettings Technology;
        public MessagesSettings Messages;
        /// <summary>
        /// Null when there is no usable entry; 0 here is a real parsed value, not the absent case.
        /// </summary>
        public int? AutoPlayBattleReportLevel;
        public bool SessionChestEnabled;
        public bool LoyaltyProgramEnabled;
        public bool AllianceChatModerationEnabled;
        public bool InstantBuyingEnabled;
        public bool ResetDailyEnabled;
        public bool CancelUnitEnabled;
        public bool IsGemSlotsFixEnabled;
        public bool AdditionalRaidLocationsEnabled;
        public bool ResourceMinesEnabled;
        public bool AllianceCitiesEnabled;
        public bool ShowBuildingLevelDetails;
        public bool TriggersEnabled;
        public bool HideAggressivePacks;
        public bool NewResourceBoostsEnabled;
        public bool UnitAutoHideEnabled;
        public bool MovementBoostsEnabled;
        public bool FbSharingEnabled;
        public bool ViberLoginEnabled;
        /// <summary>
        /// Both ints fall back to 5, not 0, when their entry is missing or unreadable; see
        /// GetIntParameter.
        /// </summary>
        public int AllGemsCraftPairCount;
        public int GlobalEventsRangeLevel;

        /// <summary>
        /// dto.SignInParameters must be non-null, and free of null entries for the local storage
        /// and unit builders. Both call Contains on the list and on each string before any check,
        /// so either case throws here.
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
            // Each flag like this is an exact, case-sensitive match on a whole entry, so "vip"
            // does not match "vip:1" or "VIP".
            VipEnabled = dto.SignInParameters.Contains("vip");
            // The key text must stay exactly as written here, since only an identical entry turns
            // the flag on.
            FilterTopAchievements = dto.SignInParameters.Contains("filter_top_acievements");
            IsCheatGrabFixed = dto.SignInParameters.Contains("cheatgrab_fixed");
            TowersEnabled = dto.SignInParameters.Contains("towers_enabled");
            ViralityEnabled = dto.SignInParameters.Contains("has_virality");
            StoryRaidsEnabled = dto.SignInParameters.Contains("story_raid_locations_enabled");
            Inventory = new InventorySettings(dto);
            Dragon = FromParameter<DragonSettings>(dto, "dragon_settings");
            SectorTeleportation = FromParameter<SectorTeleportationSettings>(dto, "sector_teleportation_settings");
            AggressivePacks = FromParameter<AggressivesPackSettings>(dto, "aggressive_packs_settings");
            GlobalMessageShowMode = FromParameter<GlobalMessageShowModeSettings>(dto, "global_message_show_mode");
            DynamicMines = FromParameter<DynamicMinesSettings>(dto, "dynamic_mines_settings");
            Technology = FromParameter<TechnologySettings>(dto, "technology_settings");
            Messages = FromParameter<MessagesSettings>(dto, "messages_settings");
            AutoPlayBattleReportLevel = GetAutoPlayBattleReportLevel(dto);
            SessionChestEnabled = dto.SignInParameters.Contains("session_chest_enabled");
            LoyaltyProgramEnabled = dto.SignInParameters.Contains("loyalty_program_enabled");
            AllianceChatModerationEnabled = dto.SignInParameters.Contains("alliance_chat_moderation_enabled");
            InstantBuyingEnabled = dto.SignInParameters.Contains("instant_buying_enabled");
            ResetDailyEnabled = dto.SignInParameters.Contains("reset_daily_enabled");
            CancelUnitEnabled = dto.SignInParameters.Contains("cancel_unit_enabled");
            IsGemSlotsFixEnabled = dto.SignInParameters.Contains("gem_slots_fix_enabled");
            AdditionalRaidLocationsEnabled = dto.SignInParameters.Contains("bmi_additional_raidLocation_enabled");
            // This flag and the sharing and login flags below are inverted: on by default, and off
            // only when the disabling entry is present.
            ResourceMinesEnabled = !dto.SignInParameters.Contains("resource_mines_disabled");
            AllianceCitiesEnabled = dto.SignInParameters.Contains("alliance_city_enabled");
            ShowBuildingLevelDetails = dto.SignInParameters.Contains("show_building_level_details");
            TriggersEnabled = dto.SignInParameters.Contains("trigger_events_enabled");
            HideAggressivePacks = dto.SignInParameters.Contains("hide_aggressive_packs");
            NewResourceBoostsEnabled = dto.SignInParameters.Contains("new_resource_boosts_enabled");
            UnitAutoHideEnabled = dto.SignInParameters.Contains("unit_autohide_enabled");
            MovementBoostsEnabled = dto.SignInParameters.Contains("movement_boosts_enabled");
            FbSharingEnabled = !dto.SignInParameters.Contains("disable_fb_sharing");
            ViberLoginEnabled = !dto.SignInParameters.Contains("viber_login_disabled");
            AllGemsCraftPairCount = GetIntParameter(dto, "all_gems_craft_pair_count");
            GlobalEventsRangeLevel = GetIntParameter(dto, "global_events_range_level");
        }

        /// <summary>
        /// The number after ':' in the parameter "key:number", 0 when it is missing or unreadable.
        /// </summary>
        private static double GetNumber(SignInResultDto dto, string key)
        {
            // Matches the first entry that starts with key followed by ':', so a longer key that
            // merely shares the prefix is not caught. For example,
            // "saleable_experience_max_count:10" yields 10, while "…:abc" or "…:1,5" yields 0,
            // since the invariant Float style reads only '.' as the decimal point.
            string parameter = dto.SignInParameters.Find(p => p != null && p.StartsWith(key + ":"));
            double value;
            return parameter != null && double.TryParse(parameter.Substring(key.Length + 1), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : 0;
        }

        /// <summary>
        /// The number after ':' in the first parameter containing key, 5 when it is missing or
        /// unreadable.
        /// </summary>
        private static int GetIntParameter(SignInResultDto dto, string key)
        {
            // Unlike GetNumber, this matches key anywhere in an entry, so a longer key containing
            // it can be picked if it comes first. The value is the text between the first and
            // second ':': "global_events_range_level:8" gives 8 and "…:x" gives 5. An entry with
            // no ':' has no second part, so indexing [1] throws IndexOutOfRangeException.
            var parameter = dto.SignInParameters.Find(p => p != null && p.Contains(key));
            if (parameter == null)
            {
                return 5;
            }

            var valueText = parameter.Split(new[] { ':' })[1];
            int resultValue;
            bool parseResult = Int32.TryParse(valueText, out resultValue);
            return parseResult ? resultValue : 5;
        }

        private static T FromParameter<T>(SignInResultDto dto, string key) where T : class, new()
        {
            string parameter = dto.SignInParameters.Find(p => p != null && p.StartsWith(key + ":"));
            // Takes everything after the first "key:" rather than splitting on ':', because JSON
            // text holds colons of its own; a missing entry yields new T() with field defaults.
            return parameter == null ? new T() : JsonC.FromJsonStr<T>(parameter.Substring(key.Length + 1));
        }

        /// <summary>
        /// Returns null for a null or empty list, no entry containing the name, no ':' or a
        /// non-integer second part; e.g. "autoplay_battle_report_level:12" gives 12.
        /// </summary>
        private static int? GetAutoPlayBattleReportLevel(SignInResultDto dto)
        {
            List<string> commands = dto.SignInParameters;
            if (commands == null || commands.Count == 0)
            {
                return null;
            }

            string parameter = commands.FirstOrDefault(p => p != null && p.Contains("autoplay_battle_report_level"));
            if (parameter == null)
            {
                return null;
            }

            string[] args = parameter.Split(new[] { ':' });
            if (args.Length < 2)
            {
                return null;
            }

            int value;
            if (!Int32.TryParse(args[1], out value))
            {
                return null;
            }

            return value;
        }

        /// <summary>
        /// The casts to int truncate toward zero, so "saleable_experience_max_count:10.9" gives 10,
        /// and any missing count, level or price becomes 0.
        /// </summary>
        private BlackMarketSettings BuildBlackMarketSettings(SignInResultDto dto)
        {
            return new BlackMarketSettings
            {
                SellBlackCrystals = dto.SignInParameters.Contains("skill_point_black_cristal_enabled"),
                SellNearestNeededDrawings = dto.SignInParameters.Contains("sell_nearest_needed_drawings"),
                SaleableExperienceMaxCount = (int)GetNumber(dto, "saleable_experience_max_count"),
                SaleableExperienceMaxLevel = (int)GetNumber(dto, "saleable_experience_max_level"),
                SaleableExperienceCrystalPrice = GetNumber(dto, "saleable_experience_crystal_price"),
                SaleableExperienceMinPrice = GetNumber(dto, "saleable_experience_min_price"),
                // The parameter names below are this build's choice (no copy holds them).
                SaleableExperienceEnabled = dto.SignInParameters.Contains("saleable_experience_enabled"),
                EffectAttackPowerBonusEnabled = dto.SignInParameters.Contains("bm_attack_power_bonus_enabled"),
                EffectDefensePowerBonusEnabled = dto.SignInParameters.Contains("bm_defense_power_bonus_enabled"),
                UsedBlackMarketItemResetDailyLimit = (int)GetNumber(dto, "bm_reset_daily_limit")
            };
        }

        /// <summary>
        /// Uses the first entry containing "local_storage", in the form "name:factor;minutes"; e.g.
        /// "local_storage:1.5;30" gives factor 1.5 and 30 minutes. Parsing is strict: a missing ':'
        /// or ';' throws IndexOutOfRangeException. A non-number, or a fractional minute count like
        /// "2.5", throws FormatException, which aborts the FeatureSettings constructor.
        /// </summary>
        private static LocalStorageSettings BuildLocalStorageSettings(SignInResultDto dto)
        {
            LocalStorageSettings settings = new LocalStorageSettings();

            foreach (string property in dto.SignInParameters)
            {
                if (property.Contains("local_storage"))
                {
                    settings.Enabled = true;
                    var values = property.Split(':')[1].Split(';');
                    // The factor goes through float before widening to double, so a value like 0.1
                    // is stored as about 0.100000001.
                    settings.LocalStorageFactor = float.Parse(values[0], CultureInfo.InvariantCulture);
                    settings.MinimumCollectionIntervalMinutes = int.Parse(values[1], CultureInfo.InvariantCulture);
                    break;
                }
            }
            return settings;
        }

        private static RateSettings BuildRateSettings(SignInResultDto dto)
        {
            RateSettings settings = new RateSettings();
            // Only the first entry containing "min_rate_level" counts, because of the break below.
            foreach (string property in dto.SignInParameters.Where(propery => (propery != null) && propery.Contains("min_rate_level")))
            {
                settings.Enabled = true;
                var values = property.Split(':');
                if (values.Length > 1)
                {
                    // TryParse writes 0 to RateLevel on failure, so "min_rate_level:x" ends
                    // disabled with level 0, while "min_rate_level:7" gives Enabled and 7.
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
        /// Takes the first entry containing "us" anywhere, not only as a key, and deserializes the
        /// text after its first ':' as UnitSettings. With no ':', IndexOf gives -1, so Substring(0)
        /// passes the whole entry. With no match it returns null, leaving Unit null.
        /// </summary>
        private static UnitSettings BuildUnitSettings(SignInResultDto dto)
        {
            foreach (string propery in dto.SignInParameters)
            {
                if (propery.Contains("us"))
                {
                    int index = propery.IndexOf(':');
                    string json = propery.Substring(index + 1);
                    return JsonC.FromJsonStr<UnitSettings>(json);
                }
            }

            return null;
        }
    }
}
