/*
 * Turns the sign-in result's list of parameter strings into a read-only snapshot of feature
 * switches and tuning values. Bare switches are tested by exact equality against the list. Valued
 * entries have a "name:value" shape and are found by substring search. Grouped settings objects
 * read their own entries from the same DTO. Every field is assigned once in the constructor, and a
 * valued entry that is missing or fails to parse falls back to a fixed default or to null.
 */
using Assets.Model.Common.Settings;
using Assets.Model.Gameplay.Login;
namespace Assets.Model.Base.Common.Settings
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using Assets.Model.Base.Gameplay.Login;

    public class FeatureSettings
    {
        public readonly LocalStorageSettings LocalStorage;
        public readonly UnitSettings Unit;
        public readonly BlackMarketSettings BlackMarket;
        public readonly AllianceSettings Alliance;
        public readonly RateSettings Rate;
        public readonly ShopSettings Shop;
        public readonly SectorTeleportationSettings SectorTeleportation;
        public readonly InventorySettings Inventory;
        public readonly ShareSettings Share;
        public readonly TechnologySettings Technology;
        public readonly AggressivesPackSettings AggressivePacks;
        public readonly ProductsVisibleSettings ProductsVisible;
        public readonly MessagesSettings Messages;
        public readonly VideoSettings Video;
        public readonly GlobalMessageShowModeSettings GlobalMessageShowMode;
        public readonly DynamicMinesSettings DynamicMines;
        public readonly DragonSettings Dragon;
        public readonly GiftSettings Gift;
        /// <summary>
        /// Locale codes read from the disabled_languages entry; an empty array when that entry is
        /// absent.
        /// </summary>
        public readonly string[] DisabledLanguages;
        /// <summary>
        /// Defaults to 1.0 when the entry is absent or is not a number.
        /// </summary>
        public readonly double UnitSpeedCoefficient;
        /// <summary>
        /// Null whenever the open_map_after_send_troops_level_limit entry is absent, lacks a value
        /// or is not an integer; AutoPlayBattleReportLevel follows the same rules.
        /// </summary>
        public readonly int? SendTroopsAndGoTomapLevelLimit;
        public readonly int? AutoPlayBattleReportLevel;
        public readonly bool DefenderLimitEnabled;
        public readonly bool ConsumptionBoostsEnabled;
        public readonly bool SkillsEnabled;
        public readonly bool VipEnabled;
        public readonly bool IsCheatGrabFixed;
        public readonly bool TowersEnabled;
        public readonly bool ViralityEnabled;
        public readonly bool StoryRaidsEnabled;
        public readonly bool FilterTopAchievements;
        public readonly bool MovementBoostsEnabled;
        public readonly bool AllianceMissionEnabled;
        public readonly bool NotificationTrackingDisabled;
        public readonly bool SessionChestEnabled;
        public readonly bool LoyaltyProgramEnabled;
        public readonly bool GiftsLocalNotificationEnabled;
        public readonly bool ChatRoomsEnabled;
        public readonly bool AllianceChatModerationEnabled;
        public readonly bool IncognitoModeEnabled;
        public readonly bool AllowTroopsStarvation;
        /// <summary>
        /// Defaults to 5 when the entry is absent or not an integer.
        /// </summary>
        public readonly int GlobalEventsRangeLevel;
        public readonly bool ShowTournamentMaxMultiplier;
        public readonly bool HideAggressivePacks;
        public readonly bool CanUseKayako;
        public readonly bool InstantBuyingEnabled;
        public readonly bool InventoryChestsDisabled;
        public readonly bool ResetDailyEnabled;
        public readonly bool UnitAutoHideEnabled;
        public readonly bool NewResourceBoostsEnabled;
        public readonly bool CancelUnitEnabled;
        public readonly bool ViberLoginEnabled;
        public readonly bool IsGemSlotsFixEnabled;
        public readonly bool AdditionalRaidLocationsEnabled;
        public readonly bool FbSharingEnabled;
        /// <summary>
        /// Defaults to 5 when the entry is absent or not an integer.
        /// </summary>
        public readonly int AllGemsCraftPairCount;
        public readonly bool ResourceMinesEnabled;
        public readonly bool ProductionTechnologiesEnabled;
        public readonly bool AllianceCitiesEnabled;
        /// <summary>
        /// Defaults to 0 when the entry is absent or not an integer.
        /// </summary>
        public readonly int CityRectSize;
        public readonly bool ShowBuildingLevelDetails;
        public readonly bool TriggersEnabled;
        public readonly bool RichNotificationCacheEnabled;
        public readonly bool ResourcePreloadEnabled;
        public readonly bool CitySearchEnabled;

        /// <summary>
        /// Each assignment reads the DTO on its own and none reads another field, so their order
        /// carries no dependency.
        /// </summary>
        public FeatureSettings(SignInResultDto dto)
        {
            this.LocalStorage = new LocalStorageSettings(dto);
            this.BlackMarket = new BlackMarketSettings(dto);
            this.Rate = new RateSettings(dto);
            this.Alliance = new AllianceSettings(dto);
            this.Shop = new ShopSettings(dto);
            this.Inventory = new InventorySettings(dto);
            this.Technology = new TechnologySettings(dto);
            this.AggressivePacks = new AggressivesPackSettings(dto);
            this.Messages = new MessagesSettings(dto);
            this.Video = new VideoSettings(dto);
            this.DynamicMines = new DynamicMinesSettings(dto);
            this.Gift = new GiftSettings(dto);
            this.Unit = UnitSettings.Create(dto);
            this.Share = ShareSettings.Create(dto);
            this.SectorTeleportation = SectorTeleportationSettings.Create(dto);
            this.ProductsVisible = ProductsVisibleSettings.Create(dto);
            this.GlobalMessageShowMode = GlobalMessageShowModeSettings.Create(dto);
            this.Dragon = DragonSettings.Create(dto);
            this.DisabledLanguages = GetDisabledLanguages(dto);
            this.UnitSpeedCoefficient = GetUnitSpeedCoefficient(dto);
            this.GlobalEventsRangeLevel = GetGlobalEventsRangeLevel(dto);
            this.SendTroopsAndGoTomapLevelLimit = GetSendTroopsAndGoToMapLevelLimit(dto);
            this.AutoPlayBattleReportLevel = GetAutoPlayBattleReportLevel(dto);
            this.AllGemsCraftPairCount = GetAllGemsCraftPairCount(dto);
            this.CityRectSize = GetCityRectSize(dto);
            // List.Contains compares whole strings, so a switch is on only when its exact key is
            // an entry by itself; the key with ":value" appended does not count.
            this.DefenderLimitEnabled = dto.SignInParameters.Contains("defender_limit_enabled");
            this.SkillsEnabled = dto.SignInParameters.Contains("skill_tree_enabled");
            this.ConsumptionBoostsEnabled = dto.SignInParameters.Contains("consumption_boosts_enabled");
            this.VipEnabled = dto.SignInParameters.Contains("vip");
            this.FilterTopAchievements = dto.SignInParameters.Contains("filter_top_acievements");
            this.IsCheatGrabFixed = dto.SignInParameters.Contains("cheatgrab_fixed");
            this.TowersEnabled = dto.SignInParameters.Contains("towers_enabled");
            this.ViralityEnabled = dto.SignInParameters.Contains("has_virality");
            this.StoryRaidsEnabled = dto.SignInParameters.Contains("story_raid_locations_enabled");
            this.MovementBoostsEnabled = dto.SignInParameters.Contains("movement_boosts_enabled");
            this.AllianceMissionEnabled = dto.SignInParameters.Contains("alliance_missions_enabled");
            this.NotificationTrackingDisabled = dto.SignInParameters.Contains("notification_tracking_disabled");
            this.SessionChestEnabled = dto.SignInParameters.Contains("session_chest_enabled");
            this.LoyaltyProgramEnabled = dto.SignInParameters.Contains("loyalty_program_enabled");
            this.GiftsLocalNotificationEnabled = dto.SignInParameters.Contains("gifts_local_notification_enabled");
            this.ChatRoomsEnabled = dto.SignInParameters.Contains("chat_rooms_enabled");
            this.AllianceChatModerationEnabled = dto.SignInParameters.Contains("alliance_chat_moderation_enabled");
            this.IncognitoModeEnabled = dto.SignInParameters.Contains("incognito_mode_enabled");
            this.AllowTroopsStarvation = dto.SignInParameters.Contains("allow_troops_starvation");
            this.ShowTournamentMaxMultiplier = dto.SignInParameters.Contains("show_tournament_max_multiplier");
            this.HideAggressivePacks = dto.SignInParameters.Contains("hide_aggressive_packs");
            // Inverted switch: on by default and turned off only by a disable_kayako entry.
            // ViberLoginEnabled, FbSharingEnabled and ResourceMinesEnabled below work the same
            // way.
            this.CanUseKayako = !dto.SignInParameters.Contains("disable_kayako");
            this.InstantBuyingEnabled = dto.SignInParameters.Contains("instant_buying_enabled");
            // Inverted the other way: chests count as disabled unless an inventory_chests_enabled
            // entry is present.
            this.InventoryChestsDisabled = !dto.SignInParameters.Contains("inventory_chests_enabled");
            this.ResetDailyEnabled = dto.SignInParameters.Contains("reset_daily_enabled");
            this.UnitAutoHideEnabled = dto.SignInParameters.Contains("unit_autohide_enabled");
            this.CancelUnitEnabled = dto.SignInParameters.Contains("cancel_unit_enabled");
            this.NewResourceBoostsEnabled = dto.SignInParameters.Contains("new_resource_boosts_enabled");
            this.ViberLoginEnabled = !dto.SignInParameters.Contains("viber_login_disabled");
            this.IsGemSlotsFixEnabled = dto.SignInParameters.Contains("gem_slots_fix_enabled");
            this.AdditionalRaidLocationsEnabled = dto.SignInParameters.Contains("bmi_additional_raidLocation_enabled");
            this.FbSharingEnabled = !dto.SignInParameters.Contains("disable_fb_sharing");
            this.ResourceMinesEnabled = !dto.SignInParameters.Contains("resource_mines_disabled");
            this.ProductionTechnologiesEnabled = dto.SignInParameters.Contains("production_technologies_enabled");
            this.AllianceCitiesEnabled = dto.SignInParameters.Contains("alliance_city_enabled");
            this.ShowBuildingLevelDetails = dto.SignInParameters.Contains("show_building_level_details");
            this.TriggersEnabled = dto.SignInParameters.Contains("trigger_events_enabled");
            this.RichNotificationCacheEnabled = dto.SignInParameters.Contains("rich_notification_cache_enabled");
            this.ResourcePreloadEnabled = dto.SignInParameters.Contains("resource_preload_enabled");
            this.CitySearchEnabled = dto.SignInParameters.Contains("city_search_enabled");
        }

        private static string[] GetDisabledLanguages(SignInResultDto dto)
        {
            // Substring match: the first non-null entry that contains disabled_languages anywhere
            // in it is used.
            var disabledLanguages = dto.SignInParameters.Find(p => p != null && p.Contains("disabled_languages"));
            if (disabledLanguages == null)
            {
                return new string[0];
            }

            // Takes the text between the first and second colon and splits it on semicolons. For
            // example, "disabled_languages:de-DE;fr-FR" yields ["de-DE", "fr-FR"].
            return disabledLanguages.Split(new[] { ':' })[1].Split(new[] { ';' });
        }

        private static double GetUnitSpeedCoefficient(SignInResultDto dto)
        {
            var parameter = dto.SignInParameters.Find(p => p != null && p.Contains("unit_speed_coefficient"));
            if (parameter == null)
            {
                return 1.0;
            }

            var valueText = parameter.Split(new[] { ':' })[1];
            double resultValue;
            // The invariant culture fixes the decimal point whatever the device locale is. Float
            // with AllowThousands accepts signs, exponents and group commas, so
            // "unit_speed_coefficient:1,250.5" gives 1250.5 and "unit_speed_coefficient:abc" gives
            // 1.0.
            bool parseResult = Double.TryParse(valueText, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out resultValue);
            return parseResult ? resultValue : 1.0;
        }

        private static int GetGlobalEventsRangeLevel(SignInResultDto dto)
        {
            var parameter = dto.SignInParameters.Find(p => p != null && p.Contains("global_events_range_level"));
            if (parameter == null)
            {
                // The same default is used when the value does not parse, e.g.
                // "global_events_range_level:x" also gives 5.
                return 5;
            }

            var valueText = parameter.Split(new[] { ':' })[1];
            int resultValue;
            bool parseResult = Int32.TryParse(valueText, out resultValue);
            return parseResult ? resultValue : 5;
        }

        private static int? GetSendTroopsAndGoToMapLevelLimit(SignInResultDto dto)
        {
            List<string> commands = dto.SignInParameters;
            // Checks a null or empty list, a missing colon and a non-integer value in turn, and
            // maps each case to null rather than to a default number.
            if (commands == null || commands.Count == 0)
            {
                return null;
            }

            string parameter = commands.FirstOrDefault(p => p != null && p.Contains("open_map_after_send_troops_level_limit"));
            if (parameter == null)
            {
                return null;
            }

            // For example, "open_map_after_send_troops_level_limit:10" splits into two parts and
            // yields 10, while a bare key gives one part and returns null.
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
        /// Same checks and null results as GetSendTroopsAndGoToMapLevelLimit, applied to the
        /// autoplay_battle_report_level entry.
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

        private static int GetAllGemsCraftPairCount(SignInResultDto dto)
        {
            var parameter = dto.SignInParameters.Find(p => p != null && p.Contains("all_gems_craft_pair_count"));
            if (parameter == null)
            {
                return 5;
            }

            var valueText = parameter.Split(new[] { ':' })[1];
            int resultValue;
            bool parseResult = Int32.TryParse(valueText, out resultValue);
            return parseResult ? resultValue : 5;
        }

        private static int GetCityRectSize(SignInResultDto dto)
        {
            var parameter = dto.SignInParameters.Find(p => p != null && p.Contains("city_rect_size"));
            if (parameter == null)
            {
                return 0;
            }

            var valueText = parameter.Split(new[] { ':' })[1];
            int resultValue;
            bool parseResult = Int32.TryParse(valueText, out resultValue);
            return parseResult ? resultValue : 0;
        }
    }
}
