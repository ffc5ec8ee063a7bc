/*
 * Classifies quests and works out where the quest UI should send the player. GetQuestType reads a
 * quest's first completion to pick one of five kinds, and GetPrefabName maps that kind to a
 * description prefab name. GetQuestTarget picks a QuestTargetType from a few fixed prototype ids,
 * the scene object type, or the first completion, and GetGoToText turns that target into localized
 * button text. GetTargetSlot and SetSlotForWizard choose a sector slot for build quests, while
 * static properties hold state shared across quest screens, such as the recommendation read by
 * CheckTargetBuilding.
 */
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.Model.Gameplay.Quests.Completions;
namespace Assets.ViewModel.Forms.Questinfo
{
    using System;
    using System.Collections.Generic;

    using Assets.Model.Common.Localization;
    using Assets.Model.Gameplay;
    using Assets.Model.Gameplay.Common.SceneObjectTypes;
    using Assets.Model.Gameplay.Quests.Data;
    using Assets.Model.Gameplay.Troops;

    public static class QuestsUtils
    {
        /// <summary>
        /// The keys cover exactly the kinds GetQuestType can return, so GetPrefabName's lookup
        /// always finds a key. Ability and DynamicMine have no entry and would throw
        /// KeyNotFoundException if looked up.
        /// </summary>
        private static readonly Dictionary<QuestType, string> DescriptionPrefabs = new Dictionary
            <QuestType, string>
                {
                    { QuestType.Achievement, "AchievementQuest" },
                    { QuestType.ConstractionBuildings, "TempBuildingQuest" },
                    { QuestType.ConstractionTechnologies, "TempTechnologyQuest" },
                    { QuestType.ConstractionTroops, "TempTroopsQuest" },
                    { QuestType.RaidAndSimpleLocations, "LocationsQuest" }
                };

        /// <summary>
        /// Static, so the value is shared by every caller and kept until it is set again.
        /// </summary>
        public static int LastInitedQuestPrototype { get; set; }

        /// <summary>
        /// Read by CheckTargetBuilding; null means no recommendation, which makes that check return
        /// false.
        /// </summary>
        public static RecommendedQuestBuildingParameters RecommendedQuestParameters { get; set; }

        public static int? RecommendedQuestBuildingTypeId { get; set; }

        /// <summary>
        /// The technology the opened quest asks for; the technology trees mark it.
        /// </summary>
        public static int? QuestTechTypeId { get; set; }

        /// <summary>
        /// Only the first completion decides the kind. A null list counts as Achievement, and an
        /// empty list throws from the [0] index. Achievement fields are tested first, so a
        /// completion with both ByStats and ByBuilding set is an Achievement. A completion with
        /// none of the tested fields set throws.
        /// </summary>
        public static QuestType GetQuestType(List<QuestCompletion> completions, Quest quest)
        {
            if (completions == null || completions[0].ByStats != null
                || completions[0].ByClient != null || completions[0].ByServer != null
                || completions[0].ByBattle != null || completions[0].ByDrawingOrTechnology != null)
            {
                return QuestType.Achievement;
            }

            if (completions[0].ByBuilding != null)
            {
                return QuestType.ConstractionBuildings;
            }

            if (completions[0].ByTechnology != null)
            {
                return QuestType.ConstractionTechnologies;
            }

            if (completions[0].ByTroops != null)
            {
                return QuestType.ConstractionTroops;
            }

            if (completions[0].RaidLocation != null)
            {
                return QuestType.RaidAndSimpleLocations;
            }

            throw new Exception("Unknown quest");
        }

        /// <summary>
        /// Returns the button text for the quest's target, resolved through GetQuestTarget; nothing
        /// is stored.
        /// </summary>
        public static string SetGoToText(UserReadContext user, bool isAchievement, UserRef<QuestState> state, SceneObjectType type)
        {
            return GetGoToText(GetQuestTarget(user, isAchievement, state, type));
        }

        public static string GetGoToText(QuestTargetType target)
        {
            // The prefix is the localized go-to phrase plus a space. Navigating targets append an
            // action phrase, while start-only targets return the start-quest text without the
            // prefix.
            var res = string.Format("{0} ", Localizer.Instance.Localize("forms-questInfo-transferToQuestObjectInfo"));

            switch (target)
            {
                case QuestTargetType.Building:
                    return res + Localizer.Instance.Localize("controls-questActionButton-buildingQuestAction");
                case QuestTargetType.Technology:
                case QuestTargetType.BuyDrawing:
                    return res + Localizer.Instance.Localize("controls-questActionButton-technologyQuestAction");
                case QuestTargetType.SimpleTroop:
                    return res + Localizer.Instance.Localize("controls-questActionButton-troopQuestAction");
                case QuestTargetType.Hospital:
                    return res + Localizer.Instance.Localize("controls-questActionButton-resurrectionQuestAction");
                case QuestTargetType.Help:
                    return res + Localizer.Instance.Localize("controls-questActionButton-openHelpQuestAction");
                case QuestTargetType.BunkerSendTroops:
                case QuestTargetType.BunkerUpgrade:
                    return res + Localizer.Instance.Localize("controls-questActionButton-bunkerQuestAction");
                case QuestTargetType.RadarMines:
                    return res + Localizer.Instance.Localize("controls-questActionButton-locationQuestAction");
                case QuestTargetType.BlackMarket:
                case QuestTargetType.CreateAlliance:
                    return Localizer.Instance.Localize("forms-questInfo-startQuest");
                case QuestTargetType.Mail:
                    return Localizer.Instance.Localize("forms-questInfo-startQuest");
                case QuestTargetType.UserProfile:
                    return res + Localizer.Instance.Localize("controls-questActionButton-profileQuestAction");
                case QuestTargetType.Ratings:
                    return res + Localizer.Instance.Localize("controls-questActionButton-ratingQuestAction");
                case QuestTargetType.UnitShopInfantry:
                case QuestTargetType.UnitShopArtillery:
                case QuestTargetType.UnitShopArmored:
                case QuestTargetType.UnitShopAeroSpace:
                    return res + Localizer.Instance.Localize("controls-questActionButton-troopsQuestAction");
                case QuestTargetType.Map:
                    return res + Localizer.Instance.Localize("controls-questActionButton-globalMapQuestAction");
                case QuestTargetType.Embassy:
                case QuestTargetType.SendResources:
                case QuestTargetType.ResourceClicker:
                case QuestTargetType.TutorialQuests:
                case QuestTargetType.Profile:
                case QuestTargetType.None:
                    // Targets with no case, such as UnitShop, BlackmarketTroop or Settings, reach
                    // the empty string below.
                    return Localizer.Instance.Localize("forms-questInfo-startQuest");
            }

            return string.Empty;
        }

        /// <summary>
        /// Resolves the state reference against the user before delegating.
        /// </summary>
        public static QuestTargetType GetQuestTarget(UserReadContext user, bool isAchieveQuest, UserRef<QuestState> state, SceneObjectType type)
        {
            return GetQuestTarget(isAchieveQuest, state.Get(user), type);
        }

        /// <summary>
        /// The decision order is: the specific prototype ids first, whatever the quest kind. Then
        /// non-achievement quests use the scene object type, while achievements use the first
        /// completion, checking ByServer, ByClient, ByStats and ByBattle in that order, and the
        /// first non-null one decides. Anything unmatched ends as None.
        /// </summary>
        public static QuestTargetType GetQuestTarget(bool isAchieveQuest, QuestState questState, SceneObjectType type)
        {
            // These prototype ids override every other rule below.
            if (questState.PrototypeId == 215000 || questState.PrototypeId == 215001)
            {
                return QuestTargetType.Profile;
            }

            if (questState.PrototypeId == 200122)
            {
                return QuestTargetType.Embassy;
            }

            if (questState.PrototypeId == 200184)
            {
                return QuestTargetType.TutorialQuests;
            }

            if (questState.PrototypeId == 200181)
            {
                return QuestTargetType.BuyDrawing;
            }

            if (!isAchieveQuest)
            {
                // A non-achievement quest with no scene object type, or a type that is not a
                // building, technology or troop, ends as None.
                if (type == null)
                {
                    return QuestTargetType.None;
                }

                if (type.IsBuilding)
                {
                    // Building type Id 150 maps to BunkerUpgrade; every other building maps to
                    // Building.
                    if(type.Id == 150)
                    {
                        return QuestTargetType.BunkerUpgrade;
                    }

                    return QuestTargetType.Building;
                }

                if (type.IsTechnology)
                {
                    return QuestTargetType.Technology;
                }

                if (type.IsTroop)
                {
                    return QuestTargetType.SimpleTroop;
                }
            }
            else
            {
                // Null completions end as None. Only Completions[0] is read, so an empty list
                // throws.
                if (questState.Completions != null)
                {
                    if (questState.Completions[0].ByServer != null)
                    {
                        // For example, CaptureMine gives RadarMines. An unknown code returns None
                        // at once, so the later completion kinds are not checked.
                        switch (questState.Completions[0].ByServer.Code)
                        {
                            case QuestCompletionByServerCode.ResurrectUnit:
                                return QuestTargetType.Hospital;
                            case QuestCompletionByServerCode.RetrievedTroopsFromBunker:
                            case QuestCompletionByServerCode.SendTroopsToBunker:
                                return QuestTargetType.BunkerSendTroops;
                            case QuestCompletionByServerCode.CaptureMine:
                            case QuestCompletionByServerCode.CollectResourcesFromMine:
                                return QuestTargetType.RadarMines;
                            case QuestCompletionByServerCode.ChangeSectorName:
                                return QuestTargetType.UserProfile;
                            case QuestCompletionByServerCode.SendTradingUnitWithResources:
                                return QuestTargetType.SendResources;
                            case QuestCompletionByServerCode.CollectResourcesFromLocalStorage:
                                return QuestTargetType.ResourceClicker;
                            case QuestCompletionByServerCode.CreateAlliance:
                                return QuestTargetType.CreateAlliance;
                            default:
                                return QuestTargetType.None;
                        }
                    }

                    if (questState.Completions[0].ByClient != null)
                    {
                        switch (questState.Completions[0].ByClient.Code)
                        {
                            case QuestCompletionByClientCode.OpenBlackMarket:
                                return QuestTargetType.BlackMarket;
                            case QuestCompletionByClientCode.OpenMail:
                            case QuestCompletionByClientCode.OpenAdviser:
                                return QuestTargetType.Mail;
                            case QuestCompletionByClientCode.OpenProfile:
                                return QuestTargetType.UserProfile;
                            case QuestCompletionByClientCode.OpenRatings:
                                return QuestTargetType.Ratings;
                            case QuestCompletionByClientCode.OpenHelp:
                                return QuestTargetType.Help;
                            default:
                                return QuestTargetType.None;
                        }
                    }

                    if (questState.Completions[0].ByStats != null)
                    {
                        switch (questState.Completions[0].ByStats.StatsTypeId)
                        {
                            case StatsTypeId.InfantryTroopsTraining:
                                return QuestTargetType.UnitShopInfantry;
                            case StatsTypeId.AerospaceTroopsTraining:
                                return QuestTargetType.UnitShopAeroSpace;
                            case StatsTypeId.ArmouredTroopsTraining:
                                return QuestTargetType.UnitShopArmored;
                            case StatsTypeId.ArtilleryTroopsTraining:
                                return QuestTargetType.UnitShopArtillery;
                            case StatsTypeId.AttackingTroopsTraining:
                                // AttackingTroopsTraining gives plain UnitShop, which GetGoToText
                                // turns into an empty string.
                                return QuestTargetType.UnitShop;
                            default:
                                return QuestTargetType.None;
                        }
                    }

                    if (questState.Completions[0].ByBattle != null)
                    {
                        switch (questState.Completions[0].ByBattle.OrderId)
                        {
                            // Bunker breaks out of the switch and reaches the final None, while
                            // Robbery and Intelligence lead to the map.
                            case TroopsOrderId.Bunker:
                                break;
                            case TroopsOrderId.Robbery:
                            case TroopsOrderId.Intelligence:
                                return QuestTargetType.Map;
                            default:
                                return QuestTargetType.None;
                        }
                    }
                }
            }

            return QuestTargetType.None;
        }

        /// <summary>
        /// Throws whatever GetQuestType throws for completions it cannot classify.
        /// </summary>
        public static string GetPrefabName(List<QuestCompletion> completeons, Quest quest)
        {
            return DescriptionPrefabs[GetQuestType(completeons, quest)];
        }

        /// <summary>
        /// Only prototype ids listed in BuildQuestPrototypes get a slot, and each promo prototype
        /// shares the slot of its regular counterpart. For example, BuildBank (200106) prefers slot
        /// FirstBank (121). Any other id gives null.
        /// </summary>
        public static int? GetTargetSlot(UserReadContext user, int prototypeId, int sotId)
        {
            switch ((BuildQuestPrototypes)prototypeId)
            {
                case BuildQuestPrototypes.BuildBank:
                    return SetSlotForWizard(user, (int)BuildingTargetSlots.FirstBank, sotId);
                case BuildQuestPrototypes.BuildWareHouse:
                    return SetSlotForWizard(user, (int)BuildingTargetSlots.FirstWarehouse, sotId);
                case BuildQuestPrototypes.BuildBarraks:
                    return SetSlotForWizard(user, (int)BuildingTargetSlots.Barraks, sotId);
                case BuildQuestPrototypes.BuildWareHouses:
                    return SetSlotForWizard(user, (int)BuildingTargetSlots.SecondWarehouse, sotId);
                case BuildQuestPrototypes.BuildBanks:
                    return SetSlotForWizard(user, (int)BuildingTargetSlots.SecondBank, sotId);
                case BuildQuestPrototypes.BuyTurret:
                case BuildQuestPrototypes.BuyTurretPromo:
                    return SetSlotForWizard(user, (int)BuildingTargetSlots.Turret, sotId);
                case BuildQuestPrototypes.BuyImmortals:
                case BuildQuestPrototypes.BuyImmortalsPromo:
                    return SetSlotForWizard(user, (int)BuildingTargetSlots.Immortals, sotId);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Returns the preferred slot when it is empty. If a building already stands there, it asks
        /// the sector for a slot for sotId instead and passes that int? result through.
        /// </summary>
        public static int? SetSlotForWizard(UserReadContext user, int targetSlot, int sotId)
        {
            var building = user.Sector.GetBuildingOnSlot(targetSlot);
            if (building != null)
            {
                return user.Sector.GetTargetSlot(sotId);
            }

            return targetSlot;
        }

        public static bool CheckTargetBuilding(int targetBuilding)
        {
            // True only when a recommendation is set and its BuildingTypeId equals targetBuilding.
            return RecommendedQuestParameters != null && RecommendedQuestParameters.BuildingTypeId == targetBuilding;
        }

        /// <summary>
        /// Holds the building type that CheckTargetBuilding compares against, together with a
        /// level.
        /// </summary>
        public class RecommendedQuestBuildingParameters
        {
            public int BuildingTypeId;
            public int Level;
        }

        /// <summary>
        /// Quest prototype ids that GetTargetSlot matches after casting the incoming int.
        /// </summary>
        public enum BuildQuestPrototypes
        {
            BuildWareHouse = 200105,

            BuildBank = 200106,

            BuildBarraks = 200108,

            BuildWareHouses = 200126,

            BuildBanks = 200125,

            BuyTurret = 200162,

            BuyTurretPromo = 70760,

            BuyImmortals = 200163,

            BuyImmortalsPromo = 70631,
        }

        /// <summary>
        /// Sector slot numbers that GetTargetSlot tries first for the matching build quest.
        /// </summary>
        public enum BuildingTargetSlots
        {
            FirstBank = 121,

            FirstWarehouse = 120,

            Barraks = 109,

            SecondBank = 108,

            SecondWarehouse = 118,

            Turret = 1003,

            Immortals = 2004,
        }

        /// <summary>
        /// The destination GetQuestTarget picks and GetGoToText labels.
        /// </summary>
        public enum QuestTargetType
        {
            Building,

            BlackMarket,

            BlackmarketTroop,

            BunkerSendTroops,

            BunkerUpgrade,

            Hospital,

            Help,

            Mail,

            Map,

            RadarMines,

            RadarRaidLocations,

            Ratings,

            SimpleTroop,

            Technology,

            UnitShop,

            UnitShopInfantry,

            UnitShopArtillery,

            UnitShopArmored,

            UnitShopAeroSpace,

            UserProfile,

            Settings,

            Embassy,

            SendResources,

            ResourceClicker,

            TutorialQuests,

            BuyDrawing,

            Profile,

            CreateAlliance,

            None,

            OpenAllianceCity, SendAllianceCityReinforcement, UpgradeKeep, HeroInventory, ChangeHero, ScientificCenter,
            ViralityForm, ActivateGem, CraftGem, DragonAbilityInfo, DragonBattle, DragonInfo, AllianceCityMap, DynamicMine,
        }

        /// <summary>
        /// Kinds reported by GetQuestType; only the first five are produced there, and only those
        /// have a prefab in DescriptionPrefabs.
        /// </summary>
        public enum QuestType
        {
            Achievement,

            ConstractionBuildings,

            ConstractionTechnologies,

            ConstractionTroops,

            RaidAndSimpleLocations,

            Ability,

            DynamicMine,
        }
    }
}
