/*
 * Tracks whether the user can buy each purchasable thing: scene object types (buildings, troops,
 * technologies), the alliance city, and alliance city technologies. It also keeps the building
 * lists shown in shop tabs. One buying object per type id is created on demand and cached. Update
 * and UpdateCityBuyables first recompute what each object is missing, then derive its
 * BuyableStatus from that. An object's OnChanged is raised only when a status actually changes.
 * In-progress counters are refreshed before any status, because ObjectOfSameGroupInProgress and
 * GetTechBuyStatus read them. Shop tabs are built once in the constructor and then changed through
 * TryAddToShopTabs and TryRemoveFromShopTabs, each of which raises OnShopTabChanged with the tab
 * id.
 */
using Assets.Model.Gameplay;
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Common.Events;
using Assets.Model.Base.Gameplay.Alliances.Cities.Data;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Users.Data;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Users;

using Assets.Model.Gameplay.Static;
namespace Assets.Model.Base.Gameplay.Users
{
    /// <summary>
    /// Wrapper for Buying logic
    /// </summary>
    public class BuyingWrapper
    {
        /// <summary>
        /// Type ids in this list make CheckIfInstantUpgradeIsAvailable return false before any
        /// other check runs.
        /// </summary>
        private static readonly List<int> ObjectsForbiddenToBuyInstantly = new List<int> {800};

        /// <summary>
        /// Buying objects by type id
        /// </summary>
        private readonly Dictionary<int, SceneObject> _buyingObjects = new Dictionary<int, SceneObject>();

        /// <summary>
        /// Buying alliance city technology by technology id
        /// </summary>
        private readonly Dictionary<int, AllianceCityTechnology> _buyingAllianceCityTechs = new Dictionary<int, AllianceCityTechnology>();

        /// <summary>
        /// shop tabs
        /// </summary>
        public Dictionary<int, List<SceneObjectType>> ShopTabs { get; private set; }

        /// <summary>
        /// The on shop tab changed.
        /// </summary>
        public EventNoExcept<int> OnShopTabChanged = new EventNoExcept<int>("Buying.OnShopTabChanged");

        /// <summary>
        /// Maps each ShopTab to the building group ids it shows and the type ids it leaves out.
        /// InitShopTabs fills it, and the add/remove methods use it to find a type's tab from its
        /// BuildingInfo.GroupId.
        /// </summary>
        private List<ShopTabData> _tabsData;

        /// <summary>
        /// flag, indicating that buying objects are already created
        /// </summary>
        private bool _addedAll;
        
        /// <summary>
        /// flag, indicating that buying tech objects are already created
        /// </summary>
        private bool _addedAllTech;
        
        /// <summary>
        /// Dependencies are captured once in the constructor and read by the status methods below.
        /// </summary>
        private readonly ConstructionData _constructionData;
        private readonly Technologies.TechnologyCenter _technologyCenter;
        private readonly UserAccount _accountData;
        private readonly Assets.Model.Gameplay.Invitation.UserInvitationData _invitationData;
        private readonly UserWrapper _user;

        /// <summary>
        /// Counts of technologies in progress, split by whether they are already built. Update sets
        /// them before computing any status, and ObjectOfSameGroupInProgress uses them to decide
        /// whether a research or upgrade slot is free.
        /// </summary>
        public int UpgradingTechnologiesCount;
        public int DiscoveringTechnologiesCount;

        /// <summary>
        /// Alliance city technologies in progress: level 0 counts as researching, above 0 as
        /// upgrading. UpdateCityTechnologiesBuyable refreshes them before GetTechBuyStatus reads
        /// them.
        /// </summary>
        public int UpgradingAllianceTechnologies;
        public int ResearchingAllianceTechnologies;

        /// <summary>
        /// Dependencies are assigned before the first update, because Update reads
        /// _technologyCenter and _user.Sector. Shop tabs are built after the initial status pass.
        /// </summary>
        public BuyingWrapper(User user, UserWrapper wrapper)
        {
            _constructionData = user.GameData.ConstructionData.MustBeUpdatable();
            _technologyCenter = user.GameData.TechnologyCenter.MustBeUpdatable();
            _accountData = user.GameData.Account.MustBeUpdatable();
            _invitationData = user.GameData.InvitationData.MustBeUpdatable();
            _user = wrapper;
            UpdateOnFullUserRefresh();
            InitShopTabs();
        }

        /// <summary>
        /// Getting buying object of type
        /// </summary>
        /// <param name="type">Object type</param>
        /// <returns>Object</returns>
        public SceneObject GetBuyingObject(SceneObjectType type)
        {
            // A null type gives null. An unknown id creates and caches a buying object through
            // AddBuyObj. For a type that is neither building, troop nor technology, AddBuyObj
            // returns null and caches nothing, so each later call tries again.
            if (type == null)
                return null;
            SceneObject o;
            return _buyingObjects.TryGetValue(type.Id, out o) ? o : AddBuyObj(type);
        }

        /// <summary>
        /// update on full user refresh
        /// </summary>
        public void UpdateOnFullUserRefresh()
        {
            // A full refresh recomputes required-object lists, and it also recomputes objects
            // already at MaximumLevelReached or CannotBeBought, which a plain Update skips.
            Update(true, true);
        }

        /// <summary>
        /// Update buyables status
        /// </summary>
        public void Update(bool updateMissingObjects = false, bool updateAll = false)
        {
            // On the first call, a buying object is created for every static type not yet cached.
            // Later calls only recompute statuses.
            if (!_addedAll)
            {
                foreach (var sot in StaticData.Current.SceneObjectTypes.Where(sot => !_buyingObjects.ContainsKey(sot.Id)))
                    AddBuyObj(sot);
                _addedAll = true;
            }
            // The counters must be set before UpdateObjectsStatus, because GetBuyStatus consults
            // ObjectOfSameGroupInProgress, which reads them. Example: one unbuilt technology in
            // progress and one built one give Discovering 1 and Upgrading 1.
            var techs = _technologyCenter.ReasearchedTechnologies;
            var upgradedTechs = techs.Where(x => x.InProgress).ToList();
            DiscoveringTechnologiesCount = upgradedTechs.Count(x => !x.IsBuilt);
            UpgradingTechnologiesCount = upgradedTechs.Count(x => x.IsBuilt);
            
            // Three sets are updated: the cached buying templates, the user's sector buildings,
            // and the user's researched technologies.
            UpdateObjectsStatus(_buyingObjects.Values,updateMissingObjects, updateAll);
            UpdateObjectsStatus(_user.Sector.Buildings, updateMissingObjects, updateAll);
            UpdateObjectsStatus(_technologyCenter.ReasearchedTechnologies, updateMissingObjects, updateAll);
        }

        /// <summary>
        /// Tries to add the specified type to shop tabs
        /// </summary>
        /// <returns>
        /// true if the type was added.
        /// </returns>
        /// <param name='type'>
        /// Type.
        /// </param>
        public bool TryAddToShopTabs(SceneObjectType type)
        {
            // The tab is found by group id. SingleOrDefault throws if two tabs list the same
            // group. The type must have BuildingInfo, and the constructor must already have run
            // InitShopTabs.
            ShopTabData data = _tabsData.SingleOrDefault(td => td.Groups.Contains((int)type.BuildingInfo.GroupId));
            if (data == null)
            {
                //should not get to this point, error in configuration
                return false;
            }

            var shopTabs = ShopTabs[(int)data.Tab];
            // A type whose id is already in the tab is not added twice, and no event is raised for
            // it.
            if (shopTabs.SingleOrDefault(sot => sot.Id == type.Id) == null)
            {
                shopTabs.Add(type);
                OnShopTabChanged.Enqueue((int) data.Tab);
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Tries to remove the specified type from shop tabs
        /// </summary>
        /// <returns>
        /// true if the type was removed.
        /// </returns>
        /// <param name='type'>
        /// Type.
        /// </param>
        public bool TryRemoveFromShopTabs(SceneObjectType type)
        {
            // The type stays in its tab while the user owns fewer buildings of it than
            // SaleableInfo.Limit. Example: with limit 3 and 2 built this returns false; with 3
            // built it goes on to remove the type.
            if (type.SaleableInfo.Limit > _user.Sector.GetBuildings(type.Id, 0).Count())
                return false;
            
            ShopTabData data = _tabsData.SingleOrDefault(td => td.Groups.Contains((int)type.BuildingInfo.GroupId));

            if (data == null)
            {
                //should not get to this point, error in configuration
                return false;
            }

            // List.Remove matches by equality on the type object and returns false if the type
            // isn't in the tab, so the event is raised only for a real removal.
            if (ShopTabs[(int)data.Tab].Remove(type))
            {
                OnShopTabChanged.Enqueue((int) data.Tab);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Runs at most once, because ShopTabs is non-null after the first call.
        /// </summary>
        private void InitShopTabs()
        {
            if(ShopTabs != null)
                return;
            
            ShopTabs = new Dictionary<int, List<SceneObjectType>>();

            // Each tab lists building group ids, plus optional type ids to exclude even when their
            // group matches.
            _tabsData = new List<ShopTabData>
            {
                new ShopTabData
                {
                    Tab = ShopTab.RegularBuildings,
                    Groups = new List<int> {0, 3, 1},
                    ExcludeIds = new[]
                    {
                        199, 198, 197
                    }
                },
                new ShopTabData
                {
                    Tab = ShopTab.DefensiveBuildings,
                    Groups = new List<int> {2, 7, 4}
                }
            };
            
            // When this feature flag is set, the defensive tab gets an exclude list in place of
            // having none.
            if(AppModel.Settings.Features.FilterTopAchievements)
            {
                ShopTabData d = _tabsData.Find(d1 => d1.Tab == ShopTab.DefensiveBuildings);
                d.ExcludeIds = new[]
                {
                    305,
                    281
                };
            }

            // A type goes into a tab when it is a building, is saleable, belongs to one of the
            // tab's groups, and is not excluded. Of those, only types whose owned count is still
            // below SaleableInfo.Limit are listed, matching the rule used by
            // TryRemoveFromShopTabs. Dictionary.Add would throw on a repeated tab, so each
            // ShopTabData needs a distinct Tab.
            foreach (var data in _tabsData)
            {
                var buildingTypes = from sot in StaticData.Current.SceneObjectTypes
                                    where sot.IsBuilding
                                          && (sot.SaleableInfo != null)
                                          && data.Groups.Contains((int)sot.BuildingInfo.GroupId)
                                          && (data.ExcludeIds == null || data.ExcludeIds.All(id => id != sot.Id))
                                    select sot;
                ShopTabs.Add((int) data.Tab, buildingTypes.Where(sot => sot.SaleableInfo.Limit > _user.Sector.GetBuildings(sot.Id, 0).Count()).ToList());
            }


        }

        /// <summary>
        /// Gets SceneObject of technology that will be built the fastest amongst all technologies that are being researched right now
        /// </summary>
        /// <returns>The fastest technology. null if no researches</returns>
        public SceneObject GetTheFastestResearchingTecnology()
        {
            // Orders in-progress technologies by remaining time and takes the first. OrderBy is
            // stable, so among equal LeftTime values the earliest in the collection wins. With
            // nothing in progress, FirstOrDefault gives null.
            var technologies = _technologyCenter.ReasearchedTechnologies;
            var researchingTechnologies = technologies.Where(t => t.InProgress);
            var theFastestTechnology = researchingTechnologies.OrderBy(t => t.ConstructionInfo.LeftTime).FirstOrDefault();
            return theFastestTechnology;
        }

        /// <summary>
        /// The checks run in order, and the first failing one returns false. The object needs its
        /// own SaleableInfo with an InstantPrice, must be a building, and must have a nonzero
        /// construction time.
        /// </summary>
        public static bool CheckIfInstantUpgradeIsAvailable(SceneObject so)
        {
            var slInfo = so.SaleableInfo;

            if (ObjectsForbiddenToBuyInstantly.Contains(so.TypeId))
                return false;
            
            //if doesn't have saleable info - construction is not possible
            if (slInfo == null)
                return false;

            if (slInfo.InstantPrice == null)
                return false;

            if (!so.IsBuilding)
                return false;

            //in case construction time is zero - instant buying is not available
            if (slInfo.ConstructionSeconds == 0)
                return false;

            return true;
        }


        /// <summary>
        /// Objects already at MaximumLevelReached or CannotBeBought are skipped unless updateAll is
        /// set, so they keep their old status and missing data between full refreshes.
        /// </summary>
        private void UpdateObjectsStatus(IEnumerable<SceneObject> objects, bool updateMissingObjects = false, bool updateAll = false)
        {
            var instantBuyingFeatureEnabled = AppModel.Settings.Features.InstantBuyingEnabled;
            foreach (var so in objects)
            {
                if (!updateAll && 
                    (so.Buyable.Status == BuyableStatus.MaximumLevelReached 
                    || so.Buyable.Status == BuyableStatus.CannotBeBought))
                    continue;
                
                // When updateMissingObjects is false, MissingObjects keeps the value from the last
                // full refresh, and GetBuyStatus reads that value.
                if (updateMissingObjects)
                    so.Buyable.MissingObjects = GetMissingObjects(so.RequiredObjects);
                
                //check missing resources for building
                so.Buyable.MissingConstructionBlocks = GetMissionConstructionBlocks(so);
                // All missing-data fields are written before GetBuyStatus, because GetBuyStatus
                // decides from these fields rather than recomputing them.
                so.Buyable.MissingResources = GetMissingResources(so, false);
                var newBuyStatus = GetBuyStatus(so, false);
                BuyableStatus newInstantBuyStatus;
                // When instant buying is off or not allowed for this object, its instant status is
                // forced to CannotBeBought and its instant shortfall is cleared.
                if (instantBuyingFeatureEnabled  && CheckIfInstantUpgradeIsAvailable(so))
                {
                    so.Buyable.MissingResourceForInstantBuying = GetMissingResources(so, true);
                    newInstantBuyStatus = GetBuyStatus(so, true);
                }
                else
                {
                    newInstantBuyStatus = BuyableStatus.CannotBeBought;
                    so.Buyable.MissingResourceForInstantBuying = null;
                }
                // OnChanged fires only when the regular or the instant status changes. A change in
                // missing resources alone does not raise it.
                if (so.Buyable.Status != newBuyStatus || so.Buyable.StatusForInstantBuying != newInstantBuyStatus)
                {
                    so.Buyable.Status = newBuyStatus;
                    so.Buyable.StatusForInstantBuying = newInstantBuyStatus;
                    so.Buyable.OnChanged.Enqueue();
                }
            }
        }

        /// <summary>
        /// Statuses are tested in a fixed priority order: unsaleable or limit 0 at first level, max
        /// level, user level, first-level count limits, required objects, resources and
        /// construction blocks, and work already in progress. The first match wins. Example: a
        /// level 2 object whose type has 2 levels gets MaximumLevelReached, even if resources are
        /// also short.
        /// </summary>
        private BuyableStatus GetBuyStatus(SceneObject so, bool instantBuy)
        {
            var nextLvl = so.Level + 1;
            //check if should not be built at all and limit is 0
            var stInfo = so.Type.SaleableInfo;
            if (stInfo == null || (nextLvl == 1 && stInfo.Limit == 0))
                return BuyableStatus.CannotBeBought;
            if (nextLvl > stInfo.LevelsCount)
                return BuyableStatus.MaximumLevelReached;
            var nextLvlInfo = stInfo.GetLevelInfo(nextLvl);
            if (nextLvlInfo.RequiredUserLevel.HasValue && _accountData.Level < nextLvlInfo.RequiredUserLevel.Value)
                return BuyableStatus.LowUserLevel;

            // These limits apply only when buying the first level. A technology already active at
            // level 1 blocks a second one. For buildings, the owned count is compared with Limit.
            if (nextLvl <= 1 && ((so.IsTechnology) || (so.IsBuilding)))
            {
                if (so.IsTechnology)
                    if (_user.Technologies.HasActiveTechnology(so.Type.Id, 1))
                        return BuyableStatus.ObjectsLimitReached;
                var buildings = _user.Sector.GetBuildingsByType(so.Type.Id).ToList();
                // With RequiresAllExistingMaxLevel set, another building of this type is blocked
                // while any existing one is below its MaxLevel.
                if (stInfo.RequiresAllExistingMaxLevel && buildings.Any(o => o.Level != o.MaxLevel))
                {
                    return BuyableStatus.ExistingObjectsOfSameTypeShouldHaveMaxLevel;
                }
                if (buildings.Count >= stInfo.Limit)
                {
                    return BuyableStatus.ObjectsLimitReached;
                }
            }
            if (so.Buyable.MissingObjects != null)
                return BuyableStatus.RequiredObjectsMissing;
            if ((instantBuy ? so.Buyable.MissingResourceForInstantBuying : so.Buyable.MissingResources) != null
                || so.Buyable.MissingConstructionBlocks != 0)
                return BuyableStatus.NotEnoughResources;
            // The object's own construction having a start time blocks both buy modes. A busy
            // group blocks only the regular purchase, not the instant one.
            if ((so.ConstructionInfo != null && so.ConstructionInfo.ConstructionStartTime != null) || (ObjectOfSameGroupInProgress(so) && !instantBuy))
                return BuyableStatus.ObjectsOfSameGroupInProgress;
            
            return BuyableStatus.CanBeBought;
        }

        /// <summary>
        /// The object of same group in progress.
        /// returns true, in case maximum instant research count is reached
        /// </summary>
        /// <param name='so'>
        /// So.
        /// </param>
        public bool ObjectOfSameGroupInProgress(SceneObject so)
        {
            // Returns true when starting this object now would find no free slot: a research or
            // upgrade slot for technologies, a worker for buildings.
            var soType = so.Type;
            //in case technology - 1 technology could be updated and 1 could be researching
            if (soType.IsTechnology)
            {
                var isDiscovered = so.IsBuilt;
                var isResearched = !isDiscovered;
                var doubleQueueEnabled = AppModel.Settings.Features.Technology.TechnologyDoubleQueueEnabled;
                
                // With a single queue, any technology in progress blocks every other one. With the
                // double queue, an unbuilt technology needs a free discovery slot and a built one
                // needs a free upgrade slot. Example: Discovering 1, Upgrading 0 blocks a new
                // research but allows an upgrade.
                if (!doubleQueueEnabled)
                {
                    //if user has already 1 researching technology
                    if (DiscoveringTechnologiesCount + UpgradingTechnologiesCount > 0)
                        return true;
                    return false;
                }
                    
                if (isResearched && DiscoveringTechnologiesCount < 1)
                    return false;

                if (isDiscovered && UpgradingTechnologiesCount < 1)
                    return false;

                return true;
            }
            if (soType.IsBuilding)
            {
                // Non-functional buildings and type id 800 never wait for a worker.
                var functional = soType.BuildingInfo.IsFunctional;
                if (!functional)
                    return false;
                if (soType.Id == 800)
                    return false;
                // Regular workers have no expiry, while additional workers each have an expiry
                // time. The total slot count is the regular workers plus however many additional
                // expiry times are listed.
                List<DateTime> additionalFinishers = _constructionData.AdditionalWorkersExpireDateTimes;
                List<DateTime> buildingFinishTimes = _user.Sector.GetBuildingFinishTimes(true);
                int availableCountForConstructorTime = _constructionData.ConstructionWorkersCount;
                int availableCountForAdditionalFinisher = (additionalFinishers != null ? additionalFinishers.Count : 0);
                int availableCount = availableCountForConstructorTime + availableCountForAdditionalFinisher;

                //free regular workers are available
                if (buildingFinishTimes.Count < availableCountForConstructorTime)
                    return false;

                //all workers are busy
                if (buildingFinishTimes.Count >= availableCount)
                    return true;

                //the new building would have to be taken by an additional worker,
                //so check that the additional workers don't expire before the work is finished

                DateTime newBuildingTime = _user.Normalization.Time.AddTicks(_constructionData.GetConstructionTicks(so, 1, false));
                buildingFinishTimes.Add(newBuildingTime);
                // Sorts finish times latest first, including the new building's finish time from
                // now. Skipping the regular-worker count then leaves the remaining times for
                // additional workers. Since the earlier checks ensure the in-progress count is at
                // least the regular count and below the total, at most additionalFinishers.Count
                // entries remain, so j below never goes negative.
                buildingFinishTimes.Sort((time, dateTime) => -time.CompareTo(dateTime));
                buildingFinishTimes = buildingFinishTimes.Skip(availableCountForConstructorTime).ToList();

                //no additional workers
                if (additionalFinishers == null || additionalFinishers.Count == 0)
                    return true;

                //check if existing additional workers expire before the buildings are finished
                for (int i = 0; i < buildingFinishTimes.Count; i++)
                {
                    // Pairs the i-th remaining finish time with the additional expiry counted from
                    // the end of the list. Example: 2 regular workers, 1 additional, 2 buildings
                    // running; after adding and skipping, one finish time remains and is compared
                    // with additionalFinishers[0]. If that work would finish after the worker
                    // expires, this returns true.
                    int j = additionalFinishers.Count - 1 - i;
                    DateTime additionalWorkerTime = additionalFinishers[j];
                    if (buildingFinishTimes[i] > additionalWorkerTime)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same pricing calls that GetMissingResources uses. A null object gives null.
        /// </summary>
        public Resources GetSoPrice(SceneObject so, bool instantBuy)
        {
            if (so == null)
                return null;

            return instantBuy ? _user.Shop.GetInstantPrice(so.Type, so.NextLevel) : _user.Shop.GetPrice(so.Type, so.NextLevel, true);
        }

        /// <summary>
        /// Returns null when the type is unsaleable, has no price, or is affordable. Otherwise
        /// returns the price minus the user's raw resources.
        /// </summary>
        private Resources GetMissingResources(SceneObject so, bool instantBuy)
        {
            if (so.Type.SaleableInfo == null)
                return null;
            Resources price = instantBuy ? _user.Shop.GetInstantPrice(so.Type, so.NextLevel) : _user.Shop.GetPrice(so.Type, so.NextLevel, true);
            if (price == null)
                return null;
            // Currencies whose price truncates to 0 as an int are zeroed on the value returned by
            // Clone before the comparison. Example: a GoldMoney price of 0.4 casts to 0, so gold
            // is zeroed on the available side too.
            Resources availableClone = _user.Resources.Raw.Clone();
            if ((int)price.GoldMoney == 0)
                availableClone.GoldMoney = 0;
            if ((int)price.Uranium == 0)
                availableClone.Uranium = 0;
            if ((int)price.Titanite == 0)
                availableClone.Titanite = 0;
            if ((int)price.Money == 0)
                availableClone.Money = 0;
            if (availableClone.GreaterOrEquals(price))
                return null;
            return price.Substract(_user.Resources.Raw);
        }

        /// <summary>
        /// Returns how many construction blocks are still needed, never less than 0. Example: has
        /// 3, price 5 gives Math.Min(0, -2) * -1 = 2. Has 7, price 5 gives 0.
        /// </summary>
        private int GetMissionConstructionBlocks(SceneObject so)
        {
            if (so.Type.SaleableInfo == null)
                return 0;
            int price = _user.Shop.GetConstructionBlockPrice(so.Type, so.NextLevel);
            int has = _invitationData.ConstructionBlockCount;
            return Math.Min(0, has - price)*-1;
        }

        /// <summary>
        /// Returns null, not an empty list, when everything required is present, which is what
        /// GetBuyStatus tests for.
        /// </summary>
        private ICollection<RequiredObject> GetMissingObjects(IEnumerable<RequiredObject> objects)
        {
            if (objects == null)
                return null;
            List<RequiredObject> missing = (from o in objects where !_user.Shop.HasRequiredObject(o) select o).ToList();
            return missing.Count == 0 ? null : missing;
        }

        /// <summary>
        /// Creates a level-0 buying object of the matching kind and caches it by type id. Troops
        /// are created with count 0. Other kinds produce null and are not cached.
        /// </summary>
        private SceneObject AddBuyObj(SceneObjectType sot)
        {
            SceneObject buyObj = null;
            if (sot.IsBuilding)
                buyObj = SceneObjectFactory.MakeBuyingBuilding(sot);
            else if (sot.IsTroop)
                buyObj = SceneObjectFactory.MakeBuyingTroops(sot, 0);
            else if (sot.IsTechnology)
                buyObj = SceneObjectFactory.MakeBuyingTechnology(sot);
            if (buyObj != null)
                _buyingObjects[sot.Id] = buyObj;
            return buyObj;
        }

        /// <summary>
        /// The city status is computed before the technology statuses. Each method returns early
        /// when alliance cities are disabled.
        /// </summary>
        public void UpdateCityBuyables()
        {
            UpdateCityBuyable();
            UpdateCityTechnologiesBuyable();
        }

        /// <summary>
        /// Missing emitters, downgrades and resources are written first, because GetCityBuyStatus
        /// reads them back from the same Buyable. OnChanged fires only on a status change.
        /// </summary>
        private void UpdateCityBuyable()
        {
            if (!AppModel.Settings.Features.AllianceCitiesEnabled)
                return;
            var oldStatus = _user.Alliance.City.Buyable.Status;
            _user.Alliance.City.Buyable.MissingEmittersCount = GetCityMissingEmittersCount();
            _user.Alliance.City.Buyable.MissingDowngrades = GetCityMissingDowngrades();
            _user.Alliance.City.Buyable.MissingResources = GetCityMissingResources();
            _user.Alliance.City.Buyable.Status = GetCityBuyStatus();
            if(oldStatus != _user.Alliance.City.Buyable.Status)
            {
                _user.Alliance.City.Buyable.OnChanged.Enqueue();
            }
        }

        /// <summary>
        /// CityLevelInfos is indexed by the current level and describes the next upgrade's
        /// requirements. When the level reaches the list's count, nothing more is required.
        /// </summary>
        private int GetCityMissingEmittersCount()
        {
            var sac = StaticData.Current.AllianceCityData;
            int level = _user.Alliance.City.Level;
            if (sac == null || level >= sac.CityLevelInfos.Count)
                return 0;
            if (!_user.Alliance.City.HasAllianceCity)
                return 0;
            AllianceCityLevelInfo info = sac.CityLevelInfos[level];
            int? emitterMinLevel = info.RequiredEmittersMinLevel;
            var awt = _user.Alliance.Towers;
            var count = 0;
            if (awt.OccupiedTowerIds != null && awt.OccupiedTowerIds.Any())
            {
			IEnumerable<Assets.Model.Gameplay.Locations.Location> enumerable = _user.Locations.GetByIds(awt.OccupiedTowerIds.ToList());
                // Counts occupied towers that have TowerData and meet the minimum level, or any
                // level when no minimum is set. Example: 3 required and 1 qualifying gives 2
                // missing. A surplus gives 0.
                count = enumerable.Count(n => n.GameData.TowerData != null 
                                              && ((emitterMinLevel.HasValue && n.GameData.TowerData.Level >= emitterMinLevel.Value) || !emitterMinLevel.HasValue ));
            }
            int requiredCount = (info.RequiredEmittersCount == null) ? 0 : info.RequiredEmittersCount.Value;
            return count <= requiredCount ? requiredCount - count : 0;
        }

        private Dictionary<int, int> GetCityMissingDowngrades()
        {
            var sac = StaticData.Current.AllianceCityData;
            int level = _user.Alliance.City.Level;
	        // Downgrades are required only while the city is at its highest reached level. A city
	        // below its highest level gets null.
	        int highestLevel = _user.Alliance.City.HighestLevel;
            if (sac == null || level >= sac.CityLevelInfos.Count)
                return null;
            if (!_user.Alliance.City.HasAllianceCity)
                return null;

	        if (level < highestLevel)
		        return null;
	        
			AllianceCityLevelInfo info = sac.CityLevelInfos[level];
			if (info.RequiredDowngrades != null
			    && info.RequiredDowngrades.Count > 0
			    && level == highestLevel)
			{
				var ad = _user.Alliance.City.EnemyDowngrades;
				// ToDictionary builds a new dictionary, so the subtractions below leave the static
				// RequiredDowngrades untouched.
				var required =
					info.RequiredDowngrades.OrderBy(kvp => kvp.Key).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
				if (ad == null || ad.Count == 0)
					return required;
				foreach (var kvp in ad)
				{
					int lvl = kvp.Key;
					int downgrades = kvp.Value;
					if (!required.Any(kvp1 => kvp1.Key <= lvl))
						continue;

					// Each enemy downgrade count is subtracted from the requirement with the
					// largest key not above its level. Entries that reach 0 are removed. Example:
					// required {2:3, 5:1} with enemy {4:2, 6:1} leaves {2:1}. Levels below every
					// key are ignored.
					var requiredKey = required.Where(rd => rd.Key <= lvl).Select(rd => rd.Key).Max();
					required[requiredKey] -= downgrades;
					if (required[requiredKey] <= 0)
						required.Remove(requiredKey);
				}
				if (required.Count > 0)
					return required;
			}

            return null;
        }

        /// <summary>
        /// Only city cash is checked. The result is the cash shortfall for the next level, or null
        /// when cash covers it.
        /// </summary>
        private AllianceResources GetCityMissingResources()
        {
            var sac = StaticData.Current.AllianceCityData;
            int level = _user.Alliance.City.Level;
            if (sac == null || level >= sac.CityLevelInfos.Count)
                return null;
            if (!_user.Alliance.City.HasAllianceCity)
                return null;
            AllianceCityLevelInfo info = sac.CityLevelInfos[level];
            double cash = _user.Alliance.City.Resources.Cash;
            if (cash < info.UpgradePriceCash)
                return AllianceResources.FromCash(info.UpgradePriceCash - cash);
            return null;
        }

        /// <summary>
        /// Trial members, users without city permissions, and alliances without a city all get
        /// CanBeBought, while GetTechBuyStatus gives CannotBeBought in the same cases.
        /// </summary>
        private BuyableStatus GetCityBuyStatus()
        {
            if(_user.Alliance.UserIsTrial)
                return BuyableStatus.CanBeBought;
            if (_user.Alliance.City.HasCityPermissions() == false)
                return BuyableStatus.CanBeBought; // we can view that the city is upgradeble
            if (!_user.Alliance.City.HasAllianceCity)
                return BuyableStatus.CanBeBought;
            var sac = StaticData.Current.AllianceCityData;
            if (sac == null)
                return BuyableStatus.CannotBeBought;
            int level = _user.Alliance.City.Level;
            List<AllianceCityLevelInfo> infos = StaticData.Current.AllianceCityData.CityLevelInfos;
            if (level >= infos.Count)
                return BuyableStatus.MaximumLevelReached;
            AllianceCityLevelInfo info = infos[level];
            // The position is zero-based, so adding 1 gives the rank. An unranked alliance gives
            // 0 here and is treated as too low.
            var allianceLevel = _user.Alliance.RatingLevelPosition + 1;
            // A lower rank number is better. Example: RequiredAllianceRank 10 with position 14
            // gives rank 15, which is greater than 10, so this returns AllianceRankIsTooLow.
            if (info.RequiredAllianceRank.HasValue
                && (info.RequiredAllianceRank.Value < allianceLevel || allianceLevel == 0))
            {
                return BuyableStatus.AllianceRankIsTooLow;
            }
            AllianceObjBuyable buyable = _user.Alliance.City.Buyable;
            // Required objects are checked before the upgrade-in-progress state, and both before
            // cash, so a city missing emitters reports RequiredObjectsMissing even when it is also
            // short of cash.
            if (buyable.MissingDowngrades != null && buyable.MissingDowngrades.Count > 0)
                return BuyableStatus.RequiredObjectsMissing;
            if (buyable.MissingEmittersCount > 0)
                return BuyableStatus.RequiredObjectsMissing;
            
            if (_user.Alliance.City.IsAllianceCityUpgrading)
                return BuyableStatus.ObjectsOfSameGroupInProgress;
                
            if (buyable.MissingResources != null && !buyable.MissingResources.IsEmpty())
                return BuyableStatus.NotEnoughResources;
            return BuyableStatus.CanBeBought;
        }



        /// <summary>
        /// Technology types are cached once, like scene objects in Update. The in-progress counters
        /// are then set before statuses, because GetTechBuyStatus reads them.
        /// </summary>
        private void UpdateCityTechnologiesBuyable()
        {
            if (!AppModel.Settings.Features.AllianceCitiesEnabled
                || StaticData.Current.AllianceCityData == null)
                return;

            if (!_addedAllTech)
            {
                foreach (AllianceCityTechnologyType sot in StaticData.Current.AllianceCityData.TechnologyTypes.Where(sot => !_buyingAllianceCityTechs.ContainsKey(sot.Id)))
                    AddBuyObj(sot);
                _addedAllTech = true;
            }

            var techs = _user.Alliance.City.Technology.Technologies;
            var upgradedTechs = techs.Where(x => x.InProgress).ToList();
            ResearchingAllianceTechnologies = upgradedTechs.Count(x => x.Level == 0);
            UpgradingAllianceTechnologies = upgradedTechs.Count(x => x.Level > 0);

            // Both the cached level-0 templates and the city's own technologies are updated.
            UpdateObjStatuses(_buyingAllianceCityTechs.Values);
            UpdateObjStatuses(_user.Alliance.City.Technology.Technologies);
        }

        /// <summary>
        /// Missing technologies and resources are written before the status, because
        /// GetTechBuyStatus reads them from the same Buyable.
        /// </summary>
        private void UpdateObjStatuses(IEnumerable<AllianceCityTechnology> techs)
        {
            if (techs == null)
                return;
            foreach (AllianceCityTechnology st in techs)
            {
                BuyableStatus oldStatus = st.Buyable.Status;
                st.Buyable.MissingTechnologies = GetMissingTechnologies(st.RequiredObjects);
                st.Buyable.MissingResources = GetTechMissingResources(st);
                st.Buyable.Status = GetTechBuyStatus(st);
                if (oldStatus != st.Buyable.Status)
                {
                    st.Buyable.OnChanged.Enqueue();
                }
            }
        }
        
        protected List<RequiredCityTechnology> GetMissingTechnologies(List<RequiredCityTechnology> required)
        {
            if (required == null)
                return null;
            // Returns null, not an empty list, when nothing is missing, so GetTechBuyStatus
            // only reports RequiredObjectsMissing when something is missing.
            var missing = (from r in required where !_user.Alliance.City.Technology.HasActiveTechnology(r.TypeId, r.Level) select r).ToList();
            return missing.Count == 0 ? null : missing;
        }

        protected AllianceResources GetTechMissingResources(AllianceCityTechnology tech)
        {
            // Only tech points are compared. Example: a price of 120 with 80 held gives a
            // shortfall of 40. No price or enough points gives null.
            AllianceResources price = _user.Shop.GetAllianceTechPrice(tech.Type, tech.NextLevel);
            if (price == null)
                return null;
            double required = price.TechPoints;
            double has = _user.Alliance.City.Resources.TechPoints;
            if (has >= required)
                return null;
            return AllianceResources.FromTechPoints(required - has);
        }

        /// <summary>
        /// Checks run in order, and the first match wins. Next level beyond LevelInfos.Count means
        /// MaximumLevelReached. A new technology already active at level 1 is limited.
        /// </summary>
        protected BuyableStatus GetTechBuyStatus(AllianceCityTechnology tech)
        {
            if(_user.Alliance.UserIsTrial)
                return BuyableStatus.CannotBeBought;
            if (_user.Alliance.City.HasCityPermissions() == false)
                return BuyableStatus.CannotBeBought;
            if (!_user.Alliance.City.HasAllianceCity)
                return BuyableStatus.CannotBeBought;
            var sac = StaticData.Current.AllianceCityData;
            if (sac == null)
                return BuyableStatus.CannotBeBought;
            var infos = tech.Type.LevelInfos;
            var nextLvl = tech.Level + 1;
            if (nextLvl > infos.Count)
                return BuyableStatus.MaximumLevelReached;
            if (nextLvl <= 1 && _user.Alliance.City.Technology.HasActiveTechnology(tech.TypeId, 1))
                return BuyableStatus.ObjectsLimitReached;
            var requiredObjBuyable = tech.Buyable;
            if (requiredObjBuyable.MissingTechnologies != null)
                return BuyableStatus.RequiredObjectsMissing;
            // Any alliance technology in progress blocks every other one, since only one runs at a
            // time.
            int upgradingAll = ResearchingAllianceTechnologies + UpgradingAllianceTechnologies;
            if (tech.ConstructionObjInfo.IsInProgress || upgradingAll > 0)
                return BuyableStatus.ObjectsOfSameGroupInProgress;
            if (requiredObjBuyable.MissingResources != null && !requiredObjBuyable.MissingResources.IsEmpty())
                return BuyableStatus.NotEnoughResources;
            return BuyableStatus.CanBeBought;
        }

        /// <summary>
        /// Like GetBuyingObject, but every alliance technology type gets an object, so the result
        /// is never null for a non-null type.
        /// </summary>
        public AllianceCityTechnology GetAllianceTechBuying(AllianceCityTechnologyType type)
        {
            if (type == null)
                return null;
            AllianceCityTechnology o;
            return _buyingAllianceCityTechs.TryGetValue(type.Id, out o) ? o : AddBuyObj(type);
        }

        /// <summary>
        /// Creates the buying object from the type id alone and overwrites any cached entry with
        /// the same id.
        /// </summary>
        protected AllianceCityTechnology AddBuyObj(AllianceCityTechnologyType type)
        {
            var buyObj = SceneObjectFactory.MakeAllianceTechnology(type.Id);
            _buyingAllianceCityTechs[type.Id] = buyObj;
            return buyObj;
        }
    }
}
