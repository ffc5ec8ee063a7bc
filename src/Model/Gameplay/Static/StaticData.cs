/*
 * Holds the game's static configuration, deserialized from JSON fields with short keys, and keeps
 * one shared instance in Current. Assigning Current stores the instance first and then runs its
 * private Cache. Cache indexes scene object types by id, computes the caravan maxima, builds the
 * technology, skill and troop relation maps, and indexes story raid locations. The setter then
 * asks the non-null nested slot, black market, alliance city and dragon ability data to cache
 * themselves. Most static helpers read through Current, so they need an assigned instance, and id
 * lookups through GetObjectType give null for unknown ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Raids.Data;
using Assets.Model.Gameplay.SectorScene;
using Assets.Model.Gameplay.Skills;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Static.Data;
using Assets.Model.Gameplay.Troops;
using Assets.Serialization;
using StaticAllianceCityData = Assets.Model.Base.Gameplay.Static.Data.StaticAllianceCityData;
using StaticInventoryData = Assets.Model.Base.Gameplay.Static.Data.StaticInventoryData;
using StaticDragonAbilitiesData = Assets.Model.Base.Gameplay.Static.Data.StaticDragonAbilitiesData;
using StaticCharacterData = Assets.Model.Base.Gameplay.Static.Data.StaticCharacterData;
using AvatarInfo = Assets.Model.Base.Gameplay.Static.Data.AvatarInfo;

namespace Assets.Model.Gameplay.Static
{
    /// <summary>
    /// Instance fields are filled by deserialization, while the derived properties and private
    /// dictionaries are filled only when the instance is assigned to Current.
    /// </summary>
    public class StaticData
    {
        public const int DailyQuestsMinPrototypeId = 180000;

        public const int QuestGroupDisplayLimit = 4;
        public const int CompletedQuestsDisplayLimit = 10;

        public const int AllianceTrialDaysPeriod = 7;

        public const int QuestsPrototypeIdCorrectionValue = 200000;

        public const int BlackMarketVipItemIdOffset = 900;
        public const int BlackMarketVipActivatorsIdOffset = 500;
        public const int BlackMarketVipPointsIdOffset = 600;

        public const int UserLevelRange = 20;

        public const int MaxCompletedDailyQuests = 10;
        public const int TroopsMovementSecondsMinRange = 60;

        public const string BraredexAllianceName = "Braredex";
        public const string BraredexAllianceLogoName = "alliance_emblem_logo_pl";
        public const string BraredexAllianceBackgroundName = "alliance_emblem_background_pl";

        public const int AllianceAchievementRate = 45;

        private const int FriendHutTypeId = 850;
        private const int TechnologyToDrawingOffset = 100;

        #region Serializable Fields
        /// <summary>
        /// Must be non-null with unique Ids when the instance becomes Current, because Cache turns
        /// it into a dictionary and ToDictionary throws on a repeated key.
        /// </summary>
        [Json("sot")]
        public List<SceneObjectType> SceneObjectTypes;

        [Json("se")]
        public SectorExtension[] Extensions;

        [Json("ss")]
        public SectorSkinType[] SectorSkinTypes;

        [Json("rl")]
        public ResourcesKitLimit[] ResourcesKitsLimits;

        [Json("rmt")]
        public ResourceMiningBoostType[] ResourceMiningBoostTypes;

        /// <summary>
        /// The initializer gives 50, which stays unless deserialization assigns another value.
        /// </summary>
        [Json("lpb")]
        public int LoaltyProgramGoldMoneyBonus = 50;

        [Json("ip15m")]
        public Resources InstantObjectPrice15Minutes;

        [Json("ip30m")]
        public Resources InstantObjectPrice30Minutes;

        [Json("ip1")]
        public Resources InstantObjectPrice1Hour;

        [Json("ip5")]
        public Resources InstantObjectPrice5Hours;

        [Json("ip10")]
        public Resources InstantObjectPrice10Hours;

        [Json("ip")]
        public Resources InstantObjectPrice10PlusHours;

        [Json("io")]
        public Resources InstantTroopsOrderPrice;

        [Json("ir")]
        public Resources InstantUnitReturnPricePerHour;

        [Json("ih")]
        public double[] InstantObjectHours;

        [Json("mp")]
        public double InstantObjectMinPrice;

        [Json("xp")]
        public double InstantObjectMaxPrice;

        [Json("bl")]
        public int BoostMaxLimit;

        [Json("ph")]
        public double[] InstantObjectPricePerHour;

        [Json("it")]
        public int InstantTroopsOrderPricePerHour;

        [Json("zp")]
        public int InstantTroopsOrderMinPrice;

        [Json("al")]
        public double AdditionalStorage;

        [Json("trb")]
        public Resources FreeTechnologiesReseachedMiningBonusPercent;

        [Json("cs")]
        public double CaravanSpeed;

        /// <summary>
        /// Base capacity that GetMaxCaravanCapacity scales up by the summed bonus percentages.
        /// </summary>
        [Json("cc")]
        public double CaravanCapacity;

        [Json("ft")]
        public int FreeTroopsMaxOrderSize;

        [Json("tps")]
        public int TroopsPerSceneObject;

        [Json("lpd")]
        public int LoaltyProgramDays;

        [Json("lb")]
        public int[] LoyaltyEveryDayBonuses;

        [Json("sud")]
        public int SkilledUserDays;

        [Json("sul")]
        public int SkilledUserLevel;

        [Json("nul")]
        public int NoviceUserLevel;

        [Json("nud")]
        public int NoviceUserDays;

        [Json("sad")]
        public StaticAchievementData AchievementData;

        [Json("smd")]
        public StaticMineData MineData;

        [Json("sod")]
        public StaticSpecialOfferData SpecialOfferData;

        [Json("scd")]
        public StaticCyborgData CyborgData;

        [Json("ad")]
        public StaticArtifactData ArtifactData;

        [Json("sdd")]
        public StaticDrawingData DrawingData;

        [Json("yd")]
        public StaticAllianceData AllianceData;

        [Json("td")]
        public StaticTowerData TowerData;

        [Json("bd")]
        public StaticBonusData BonusData;

        [Json("bk")]
        public StaticBlackMarketData BlackMarketData;

        [Json("rd")]
        public StaticRaidData RaidData;

        [Json("sx")]
        public StaticResurrectionData ResurrectionData;

        [Json("md")]
        public StaticMobileData MobileData;

        [Json("sa")]
        public StaticSkillData SkillData;

        [Json("bc")]
        public StaticResourcesConversionData ResourcesConversionData;

        [Json("sc")]
        public StaticConstructionData ConstructionData;

        [Json("ld")]
        public StaticUserLevelData UserLevelData;

        [Json("ku")]
        public StaticKnownUsersData KnownUsersData;

        [Json("vd")]
        public StaticVipData VipData;

        [Json("dd")]
        public StaticDailyQuestData DailyQuestData;

        [Json("lp")]
        public StaticLoyalityProgramData LoyaltyProgramData;

        [Json("sqd")]
        public StaticQuestData QuestData;

        [Json("acd")]
        public StaticAllianceCityData AllianceCityData;

        [Json("sid")]
        public StaticInventoryData InventoryData;

        [Json("dad")]
        public StaticDragonAbilitiesData DragonAbilitiesData;

        [Json("chd")]
        public StaticCharacterData CharacterData;

        [Json("avd")]
        public List<AvatarInfo> AvatarInfosData;

        [Json("mpk")]
        public double MutantPowerKoeff;

        [Json("bai")]
        public long? BraredexAllianceId;

        [Json("bti")]
        public long[] BraredexTowerIds;

        [Json("uml")]
        public int UserMessagesPerDayLimit;

        [Json("bt")]
        public int MaximumBattleReportLossesThreshold;

        [Json("mla")]
        public long MaxLevelAttack;

        [Json("mlr")]
        public long MaxLevelRobbery;

        [Json("mlf")]
        public long MaxLevelReinforcement;

        [Json("mlo")]
        public long MaxLevelOccupation;

        [Json("rlmax")]
        public int RaidLevelupLocationMaxLevel;

        [Json("mw")]
        public int MaxWallsPerSector;

        [Json("mt")]
        public int MaxTowersPerSector;

        [Json("mg")]
        public int MaxGatesPerSector;

        [Json("dpg")]
        public int DefenseObjectsPerGates;

        [Json("mdo")]
        public int MaxDefenseObjects;

        [Json("mmb")]
        public long MinimalMoneyBalance;

        [Json("bw")]
        public double BankAndWarehousePriceAndTimeCoef;

        [Json("dmin")]
        public long MinDegradationMiningValue;

        [Json("dmax")]
        public long MaxDegradationMiningValue;

        [Json("bts")]
        public TimeSpan BunkerUnitTime;

        #region Troops Movement Time

        [Json("utmin")]
        public double TroopsMovementMinTimeMinutes;

        [Json("utmax")]
        public double TroopsMovementMaxTimeMinutes;

        [Json("utacc")]
        public double TroopsMovementAccelerationCoef;

        #endregion

        #region Client Lozalization

        [Json("cl")]
        public Dictionary<string, string> ClientLocalization;

        #endregion

        #region Raid story

        /// <summary>
        /// When this is null, Cache leaves the story location index unset.
        /// </summary>
        [Json("rst")]
        public List<RaidLocationStoryType> RaidLocationStoryTypes;

        #endregion

        #region Missions

        [Json("tt")]
        public StaticSlotData SlotData;
        
        #endregion

        [Json("sse")]
        public SectorSlotExtension[] SectorSlotExtensions;

        [Json("sep")]
        public SlotExtensionPrice[] SlotExtensionPrices;

        [Json("drl")]
        public Resources DailyIncomingResourcesLimit;

        /// <summary>
        /// Cache enumerates this list to find technologies whose drawings cost black crystals, so
        /// it must be non-null by then.
        /// </summary>
        [Json("ttd")]
        public List<TreeElement> TechnologyTreeData;

        [Json("std")]
        public List<TreeElement> SkillTreeData;

        [Json("ru")]
        public int[] RobotUpgradeList;

        // Keys chosen in the style of the sibling keys; no copy shows them.
        [Json("mal")]
        public int MaxActiveLocations;

        [Json("tpc")]
        public int TechnologiesProtoCrystalsPrice;

        #endregion

        #region Cashes

        /// <summary>
        /// Built by Cache from SceneObjectTypes and read by GetObjectType, and through it by the
        /// drawing and technology helpers.
        /// </summary>
        private Dictionary<int, SceneObjectType> _scneneObjectTypeById;
        /// <summary>
        /// Location types flattened out of every story type and keyed by location id;
        /// GetRaidLocationType falls back to it.
        /// </summary>
        private Dictionary<RaidLocationTypeId, RaidLocationType> _storyLocationTypeById;

        #endregion

        #region Methods

        /// <summary>
        /// Computed once in Cache; later changes to the source fields are not reflected until Cache
        /// runs again.
        /// </summary>
        public double MaxCaravanCapacity { get; private set; }

        public int MaxCaravanQuantity { get; private set; }

        /// <summary>
        /// Stays 0 unless virality is enabled and the friend hut type exists, in which case Cache
        /// sums its block prices.
        /// </summary>
        public int MaxConstructionBlocks { get; private set; }
        /// <summary>
        /// Technology tree type ids whose matching drawing has a per-part price with more than zero
        /// black crystals.
        /// </summary>
        public List<int> ProtoCrystalsTechnologiesIds { get; private set; }
        /// <summary>
        /// Keyed by skill id; each list holds the skills that require that skill, with the level
        /// they require.
        /// </summary>
        public Dictionary<int, List<SkillDependecy>> SkillsDependencies { get; private set; }

        /// <summary>
        /// Maps a troop type id to the technology whose first level gives that troop a bonus.
        /// </summary>
        public Dictionary<int, int> TroopsUpgradeTechnologiesIds { get; private set; }

        /// <summary>
        /// For each troop type, the buildings that train it at some level.
        /// </summary>
        public Dictionary<int, List<int>> TroopsTypeIdToBuildingTypeIds { get; private set; }

        /// <summary>
        /// Each getter searches the black market list on every call and gives null when no boost
        /// has that type id.
        /// </summary>
        public CaravansCapacityBoostType CaravanBoost1 { get { return GetCaravanBoost(CaravansCapacityBoostTypeId.BoostValue1); } }
        public CaravansCapacityBoostType CaravanBoost2 { get { return GetCaravanBoost(CaravansCapacityBoostTypeId.BoostValue2); } }
        public CaravansCapacityBoostType CaravanBoost3 { get { return GetCaravanBoost(CaravansCapacityBoostTypeId.BoostValue3); } }

        /// <summary>
        /// The black market's favorite-users boosts, first and second in its list.
        /// </summary>
        public ExtraFavoriteUsersBoostType ExtraFavoriteUsers1 { get { return BlackMarketData.ExtraFavoriteUsersBoosts.ElementAtOrDefault(0); } }
        /// <summary>
        /// ElementAtOrDefault gives null when the list has fewer than two entries.
        /// </summary>
        public ExtraFavoriteUsersBoostType ExtraFavoriteUsers2 { get { return BlackMarketData.ExtraFavoriteUsersBoosts.ElementAtOrDefault(1); } }

        private CaravansCapacityBoostType GetCaravanBoost(CaravansCapacityBoostTypeId typeId)
        {
            // Linear search; if several boosts share a type id, the first one in list order wins.
            return BlackMarketData.CaravansCapacityBoosts.FirstOrDefault(boost => boost.TypeId == typeId);
        }

        /// <summary>
        /// Construction blocks the user may still buy: the friend hut's total less what the user
        /// holds.
        /// </summary>
        public int GetAvailableForBuyingConstructionBlocksQuantity(UserReadContext user)
        {
            // Delegates entirely to the user's invitation data; static data plays no part in the
            // result.
            return user.Invitation.GetLeftConstructionBlocks();
        }

        /// <summary>
        /// Must run after the instance is stored in _current, because GetMaxCaravanCapacity,
        /// GetMaxCaravanQuantity and GetDrawingForTechnology read Current rather than this. The id
        /// dictionary is built first because the later steps look types up through it.
        /// </summary>
        private void Cache()
        {
            _scneneObjectTypeById = SceneObjectTypes.ToDictionary(sot => sot.Id, sot => sot);
            // Reads Current.SceneObjectTypes, which is this instance's list, since the setter has
            // already assigned _current.
            MaxCaravanCapacity = GetMaxCaravanCapacity();
            MaxCaravanQuantity = GetMaxCaravanQuantity();
            ProtoCrystalsTechnologiesIds =
                TechnologyTreeData.Where(
                    element =>
                    {
                        // A drawing's id is the technology id plus 100, so technology 40 looks up
                        // drawing 140 in the dictionary built above.
                        var drawing = GetDrawingForTechnology(element.TypeId);
                        if (drawing == null || drawing.DrawingInfo == null) return false;
                        // Missing drawings or drawings without DrawingInfo are dropped; only a
                        // positive black-crystal part price keeps the technology.
                        return drawing.DrawingInfo.PricePerPart.BlackCrystals > 0;
                    }).Select(
                        element => element.TypeId).ToList();

            // For each skill X, this scans every skill type and keeps those listing X in
            // RequiredSkills, paired with the level of X they need. For example, if skill 5
            // requires skill 2 at level 3, the list under key 2 holds {Id 5, Level 3}. Skills that
            // nothing requires map to an empty list, and repeated skill ids make ToDictionary
            // throw.
            SkillsDependencies =
                SkillData.SkillTypes.ToDictionary(
                    type => type.Id,
                    type =>
                    SkillData.SkillTypes.Where(
                        skillType =>
                        skillType.RequiredSkills != null &&
                        skillType.RequiredSkills.Where(skill => skill.SkillTypeId == type.Id).Any())
                             .Select(skillType =>
                                 {
                                     var studyingSkill =
                                         skillType.RequiredSkills.FirstOrDefault(
                                             skill => skill.SkillTypeId == type.Id);
                                     if (studyingSkill == null) return null;
                                     return new SkillDependecy
                                         {
                                             Id = skillType.Id,
                                             Level = studyingSkill.RequiredLevel
                                         };
                                 }
                             ).ToList());

            // Only the first level's TroopsBonus keys are read. Dictionary.Add throws if two
            // technologies bonus the same troop id.
            TroopsUpgradeTechnologiesIds = new Dictionary<int, int>();
            foreach (var sot in SceneObjectTypes)
            {
                if (!sot.IsTechnology)
                    continue;

                // Technologies without level data or without a first-level troop bonus contribute
                // nothing.
                if (sot.TechnologyInfo.LevelInfos == null || sot.TechnologyInfo.LevelInfos.Length == 0 ||
                    sot.TechnologyInfo.LevelInfos[0].TroopsBonus == null)
                    continue;

                foreach (var troopId in sot.TechnologyInfo.LevelInfos[0].TroopsBonus.Keys)
                    TroopsUpgradeTechnologiesIds.Add(troopId, sot.Id);
            }

            TroopsTypeIdToBuildingTypeIds = new Dictionary<int, List<int>>();
            foreach (var sot in SceneObjectTypes)
            {
                if (!sot.IsBuilding || sot.BuildingInfo.LevelInfos == null)
                    continue;
                // Distinct lists a building once per troop type, even when several of its levels
                // train the same troops. Building ids are appended in SceneObjectTypes order.
                foreach (var troopsTypeId in sot.BuildingInfo.LevelInfos.Where(l => l.TroopsTypeId.HasValue).Select(l => l.TroopsTypeId.Value).Distinct())
                {
                    List<int> buildings;
                    // The list is created and stored on the first building seen for a troop type;
                    // later buildings append to that same list.
                    if (!TroopsTypeIdToBuildingTypeIds.TryGetValue(troopsTypeId, out buildings))
                        TroopsTypeIdToBuildingTypeIds.Add(troopsTypeId, buildings = new List<int>());
                    buildings.Add(sot.Id);
                }
            }

            // Story types with null or empty location lists are skipped. The rest are flattened
            // into one dictionary, which throws if two stories share a location id.
            if (RaidLocationStoryTypes != null)
                _storyLocationTypeById = RaidLocationStoryTypes.Where(type => type.RaidLocationTypes != null && type.RaidLocationTypes.Count > 0).SelectMany(type => type.RaidLocationTypes).ToDictionary(type => type.Id, type => type);

            // The friend hut's blocks are summed over all of its levels; for example, level prices
            // 2, 3 and 5 give 10.
            if (AppModel.Settings.Features.ViralityEnabled)
            {
                SceneObjectType friendHut;
                // TryGetValue leaves friendHut null when type 850 is absent, so the total is not
                // touched.
                _scneneObjectTypeById.TryGetValue(FriendHutTypeId, out friendHut);
                if (friendHut != null)
                {
                    // Reset before summing so that running Cache again on the same instance does
                    // not add to the old total.
                    MaxConstructionBlocks = 0;
                    for (int index = 0; index < friendHut.SaleableInfo.LevelInfos.Length; index++)
                        MaxConstructionBlocks += friendHut.SaleableInfo.LevelInfos[index].ConstructionBlockPrice;
                }
            }
        }

        #endregion

        #region Functions

        /// <summary>
        /// Gives null for an id with no type. Using it before Current is assigned throws a
        /// NullReferenceException.
        /// </summary>
        public static SceneObjectType GetObjectType(int id)
        {
            SceneObjectType result;
            Current._scneneObjectTypeById.TryGetValue(id, out result);
            return result;
        }

        /// <summary>
        /// Returns the level 1 saleable info for a troop type. A type with no saleable info and a
        /// zero first-level Antigen falls back to the type that ToRegular maps its id to. If
        /// ToRegular maps the id to itself, there is nothing to fall back to, so the result is
        /// null.
        /// </summary>
        public static SaleableLevelInfo GetTroopsSaleableLevelInfo(SceneObjectType sot)
        {
            // When SaleableInfo is present, the && short-circuits, so TroopsInfo is not read at
            // all.
            if (sot.SaleableInfo == null && (int) sot.TroopsInfo.LevelInfos[0].Antigen == 0)
            {
                var regularTypeId = (int) ((TroopsTypeId) sot.Id).ToRegular();
                if (regularTypeId == sot.Id)
                    return null;

                sot = GetObjectType(regularTypeId);
            }

            return sot.SaleableInfo != null ? sot.SaleableInfo.GetLevelInfo(1) : null;
        }

        /// <summary>
        /// Both the boost id and the exact percentage must match; otherwise the result is null.
        /// </summary>
        public static ResourceMiningBoostType GetResourceMiningBoostType(BoostTypeId id, int percentage)
        {
            return
                Current.ResourceMiningBoostTypes.FirstOrDefault(
                    type => type.BoostTypeId == id && type.Percentage == percentage);
        }

        public static ResourceConsumptionBonusBoostType GetResourceConsumptionBonusBoostType(BoostTypeId id,
                                                                                             int percentage)
        {
            return
                Current.BlackMarketData.ResourceConsumptionBoosts.FirstOrDefault(
                    type => type.BoostTypeId == id && type.Percentage == percentage);
        }

        /// <summary>
        /// Lists every saleable type that needs the given type, with the level that needs it. A
        /// type with any level-specific RequiredObjects is checked level by level, and a 1-based
        /// level is recorded for each match: a match at index 2 is recorded as Level 3. Otherwise
        /// only the type-wide RequiredObjects are checked, and a match counts as level 1.
        /// </summary>
        public static IEnumerable<RequiredObject> GetDepenedRequireds(SceneObjectType type)
        {
            var requiredObjects = new List<RequiredObject>();
            foreach (var sceneObjectType in Current.SceneObjectTypes)
            {
                // Types that cannot be bought have no requirements to check.
                if (sceneObjectType.SaleableInfo == null)
                    continue;

                else if (
                    sceneObjectType.SaleableInfo.LevelInfos.FirstOrDefault(li => li.RequiredObjects != null) != null)
                {
                    for (var level = 0; level < sceneObjectType.SaleableInfo.LevelInfos.Length; level++)
                    {
                        var levelInfo = sceneObjectType.SaleableInfo.LevelInfos[level];
                        if (levelInfo.RequiredObjects != null &&
                            levelInfo.RequiredObjects.Where(ro => ro.TypeId == type.Id).Any())
                            requiredObjects.Add(new RequiredObject
                                {
                                    Level = level + 1,
                                    RequiredType = RequiredType.SceneObject,
                                    TypeId = sceneObjectType.Id
                                });
                    }
                }
                else
                {
                    var requiredObjectArray = sceneObjectType.SaleableInfo.RequiredObjects;
                    if (requiredObjectArray != null && requiredObjectArray.Where(ro => ro.TypeId == type.Id).Any())
                        requiredObjects.Add(new RequiredObject
                            {
                                Level = 1,
                                RequiredType = RequiredType.SceneObject,
                                TypeId = sceneObjectType.Id
                            });
                }
            }

            return requiredObjects;
        }

        /// <summary>
        /// Applies the same two-way test as GetDepenedRequireds, but yields the types themselves,
        /// each at most once. Where is deferred, so the test runs against Current's list when the
        /// caller enumerates. The result is null when there is no instance or no type list.
        /// </summary>
        public static IEnumerable<SceneObjectType> GetDependedTypes(SceneObjectType type)
        {
            if (Current == null || Current.SceneObjectTypes == null)
                return null;

            return Current.SceneObjectTypes.Where(sot =>
                {
                    if (sot.SaleableInfo == null)
                        return false;

                    if (sot.SaleableInfo.LevelInfos.FirstOrDefault(li => li.RequiredObjects != null) != null)
                    {
                        foreach (var li in sot.SaleableInfo.LevelInfos)
                        {
                            if (li.RequiredObjects != null &&
                                li.RequiredObjects.FirstOrDefault(ro => ro.TypeId == type.Id) != null)
                                return true;
                        }

                        return false;
                    }

                    var requiredObjects = sot.SaleableInfo.RequiredObjects;
                    return requiredObjects != null &&
                           requiredObjects.FirstOrDefault(ro => ro.TypeId == type.Id) != null;
                }
                );
        }

        /// <summary>
        /// Narrows GetDependedTypes to buildings, and gives null when no instance or type list is
        /// loaded.
        /// </summary>
        public static IEnumerable<SceneObjectType> GetDependentBuildings(SceneObjectType type, int level)
        {
            if (Current == null || Current.SceneObjectTypes == null)
                return null;

            return GetDependedTypes(type).Where(sot => sot.IsBuilding);
        }

        /// <summary>
        /// Narrows GetDependedTypes to troop types, with the same null result when data is missing.
        /// </summary>
        public static IEnumerable<SceneObjectType> GetDependentTroops(SceneObjectType type, int level)
        {
            if (Current == null || Current.SceneObjectTypes == null)
                return null;

            return GetDependedTypes(type).Where(sot => sot.IsTroop);
        }

        /// <summary>
        /// SingleOrDefault gives null for an unknown id and throws if two skins share the id.
        /// </summary>
        public static SectorSkinType GetSectorSkinType(int id)
        {
            return Current.SectorSkinTypes.SingleOrDefault(s => s.Id == id);
        }

        /// <summary>
        /// Technology 40 maps to drawing 140; the result is null if that id has no type.
        /// </summary>
        public static SceneObjectType GetDrawingForTechnology(int typeId)
        {
            return GetObjectType(typeId + TechnologyToDrawingOffset);
        }

        /// <summary>
        /// The reverse of GetDrawingForTechnology: drawing 140 maps to technology 40.
        /// </summary>
        public static SceneObjectType GetTechnologyForDrawing(int drawingTypeId)
        {
            return GetObjectType(drawingTypeId - TechnologyToDrawingOffset);
        }

        /// <summary>
        /// Pure arithmetic, with no lookup: (140, 40) is true and (141, 40) is false.
        /// </summary>
        public static bool IsDrawingForTechnology(int typeId, int technologyTypeId)
        {
            return typeId == technologyTypeId + TechnologyToDrawingOffset;
        }

        #endregion

        #region Current Instance mangement

        public static StaticData Current
        {
            get { return _current; }
            // _current is assigned before Cache because Cache's helpers read Current. Assigning
            // null clears the instance without running any caching. The nested data objects are
            // checked for null before caching, but Cache itself dereferences SceneObjectTypes,
            // TechnologyTreeData and SkillData directly.
            set
            {
                _current = value;
                if (_current != null)
                {
                    _current.Cache();

                    if (_current.SlotData != null)
                    {
                        _current.SlotData.Cache();
                    }

                    if (_current.BlackMarketData != null)
                    {
                        _current.BlackMarketData.Cache();
                    }

                    if (_current.AllianceCityData != null)
                    {
                        _current.AllianceCityData.Cache();
                    }

                    if (_current.DragonAbilitiesData != null)
                    {
                        _current.DragonAbilitiesData.Cache();
                    }
                }
            }
        }

        private static StaticData _current;

        #endregion

        /// <summary>
        /// The range is inclusive at both ends, and the result is false if either bound is missing.
        /// With bounds 100 and 120, quest 120 is a tutorial and quest 121 is not.
        /// </summary>
        public bool CheckIfQuestIsTutorial(int questId)
        {
            if (!QuestData.TutotialQuestMinPrototypeId.HasValue || !QuestData.TutotialQuestMaxPrototypeId.HasValue)
                return false;
            return
                QuestData.TutotialQuestMaxPrototypeId >= questId && QuestData.TutotialQuestMinPrototypeId <= questId;
        }

        #region Private

        /// <summary>
        /// Adds up caravan capacity bonus percentages and applies them to the base capacity. Each
        /// limited building adds its top-level percent times its Limit, and each technology adds
        /// its top-level percent. The known-users maximum is added, plus the last VIP level's bonus
        /// when VIP is on. With base 1000 and a sum of 50, the result is 1000 + 1000 × 0.5 = 1500.
        /// </summary>
        private double GetMaxCaravanCapacity()
        {
            var result = 0.0;
            // Technologies are counted only if they also have SaleableInfo, because of the
            // continue above.
            foreach (var sot in Current.SceneObjectTypes)
            {
                if (sot.SaleableInfo == null)
                    continue;
                // A Limit of int.MaxValue marks an unlimited building, so it is left out rather
                // than multiplied by that count. GetLevelInfo receives the level count, which
                // picks the top level.
                if (sot.BuildingInfo != null && sot.BuildingInfo.LevelInfos.Length > 0 &&
                    sot.SaleableInfo.Limit != int.MaxValue)
                    result += sot.BuildingInfo.GetLevelInfo(sot.BuildingInfo.LevelInfos.Length).CaravanCapacityPercent.GetValueOrDefault() *
                              sot.SaleableInfo.Limit;
                if (sot.TechnologyInfo != null && sot.TechnologyInfo.LevelInfos.Length > 0)
                    result += sot.TechnologyInfo.GetLevelInfo(sot.TechnologyInfo.LevelInfos.Length).CaravanCapacityPercent.GetValueOrDefault();
            }

            result += KnownUsersData.MaxCaravansCapacityBoost;

            if (AppModel.Settings.Features.VipEnabled)
            {
                var vipList = VipData.VipLevels;
                // Only the last entry in the VIP list contributes, and only when the list is
                // non-empty.
                if (vipList != null && vipList.Count > 0)
                    result += vipList.Last().CaravanCapacityBonus;
            }

            return CaravanCapacity + CaravanCapacity * (result / 100);
        }

        /// <summary>
        /// Same scan as GetMaxCaravanCapacity, but it sums caravan counts directly with no base
        /// value. Missing values count as 0.
        /// </summary>
        private int GetMaxCaravanQuantity()
        {
            var result = 0;
            foreach (var sot in Current.SceneObjectTypes)
            {
                if (sot.SaleableInfo == null) continue;
                if (sot.BuildingInfo != null && sot.BuildingInfo.LevelInfos.Length > 0 &&
                    sot.SaleableInfo.Limit != int.MaxValue)
                    result += sot.BuildingInfo.GetLevelInfo(sot.BuildingInfo.LevelInfos.Length).CaravanQuantity.GetValueOrDefault() *
                              sot.SaleableInfo.Limit;
                if (sot.TechnologyInfo != null && sot.TechnologyInfo.LevelInfos.Length > 0)
                    result += sot.TechnologyInfo.GetLevelInfo(sot.TechnologyInfo.LevelInfos.Length).CaravanQuantity.GetValueOrDefault();
            }

            return result;
        }

        /// <summary>
        /// Returns the value of the first pair, in enumeration order, whose key is at least the
        /// given level. With keys 10, 20 and 30, level 15 returns the value stored under 20. A
        /// level above every key throws ArgumentException, and missing skill data gives 0.
        /// </summary>
        public static int GetSkillPointsByUserLevel(int level)
        {
            if (Current.SkillData == null || Current.SkillData.SkillPointsPerLevel == null)
                return 0;

            foreach (var pair in Current.SkillData.SkillPointsPerLevel)
            {
                if (pair.Key >= level)
                    return pair.Value;
            }
            throw new ArgumentException();
        }

        #endregion

        #region Nested type: SkillDependecy

        /// <summary>
        /// Entry in SkillsDependencies: Id is the skill that has the requirement, and Level is the
        /// level it needs of the skill used as the key.
        /// </summary>
        public class SkillDependecy
        {
            public int Id;
            public int Level;
        }

        #endregion

        /// <summary>
        /// Raid data is checked first, and the story location index is searched only when raid data
        /// has no type for the id. The result is null when neither has one.
        /// </summary>
        public static RaidLocationType GetRaidLocationType(RaidLocationTypeId typeId)
        {
            RaidLocationType raidLocationType = Current.RaidData.GetLocationType(typeId);
            if (raidLocationType == null)
            {
                Current._storyLocationTypeById.TryGetValue(typeId, out raidLocationType);
            }

            return raidLocationType;
        }
    }
}
