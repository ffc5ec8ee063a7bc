/*
 * Exposes the user's black market items. The read-only base counts owned items and purchase
 * counters, treating missing data as zero or empty. The editable subclass adds setters, item add
 * and remove, resource-pack tracking, and applying or undoing an item's effect. Owned items form a
 * flat list with one entry per copy, so counts come from counting matching ids. ActivateItem
 * returns an ItemActivationState that UndoActivate needs in order to reverse the same effect.
 * Setters and item changes call InitializeIfNeeded first so they never write into missing data.
 */
using System.Linq;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using System;
using System.Collections.Generic;
using Assets.Model.Common.Errors;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Users;
using Assets.Model.Gameplay.Users.Data;

namespace Assets.Model.Gameplay.Shop.BlackMarket
{
    public abstract class BlackMarketWrapperReadOnly
    {
        protected readonly UserGameData GameData;
        protected readonly UserCommonData CommonData;
        protected readonly ConstructionData ConstructionData;
        protected readonly UserWrapper User;

        /// <summary>
        /// Queued by AddItems and RemoveItems after every change to the owned list.
        /// </summary>
        public Assets.Model.Common.Events.UserEvent ItemsChanged = 
            new Assets.Model.Common.Events.UserEvent("BlackMarketWrapper.ItemsChanged");

        protected BlackMarketWrapperReadOnly(User user, UserWrapper wrapper)
        {
            GameData = UpdatableUtils.MustBeUpdatable(user.GameData);
            CommonData = UpdatableUtils.MustBeUpdatable(user.GameData.CommonData);
            ConstructionData = UpdatableUtils.MustBeUpdatable(user.GameData.ConstructionData);
            User = wrapper;
        }

        #region Members

        protected static readonly Assets.Dependencies.Logging.ILog Log = Assets.Model.Common.Logging.LogManager.GetLogger(
            System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Each purchase counter reads 0 while the user has no black market data.
        /// </summary>
        public int StrategyTroopsPurchasesCount
        {
            get
            {
                return GameData.BlackMarketData == null
                         ? 0
                         : GameData.BlackMarketData.StrategyTroopsPurchasesCount;
            }
        }
        public int TroopsPurchasesCount
        {
            get
            {
                return GameData.BlackMarketData == null
                         ? 0
                         : GameData.BlackMarketData.TroopsPurchasesCount;
            }
        }

        public int DrawingsPurchasesCount
        {
            get
            {
                return GameData.BlackMarketData == null
                         ? 0
                         : GameData.BlackMarketData.DrawingsPurchasesCount;
            }
        }

        public int BuildingsPurchasesCount
        {
            get
            {
                return GameData.BlackMarketData == null
                         ? 0
                         : GameData.BlackMarketData.BuildingsPurchasesCount;
            }
        }

        public int CaravansCapacityPurchasesCount
        {
            get
            {
                return GameData.BlackMarketData == null
                         ? 0
                         : GameData.BlackMarketData.CaravansCapacityPurchasesCount;
            }
        }
        
        /// <summary>
        /// One list entry per recorded resource-kit purchase, so repeated purchases of the same kit
        /// each count.
        /// </summary>
        public int BoughtResourceItemsCount
        {
            get { return CommonData.BoughtResourceKitIds == null ? 0 : CommonData.BoughtResourceKitIds.Count; }
        }

        public List<UserBlackMarketItem> BoughtItems
        {
            // Null when no data exists; each copy of an item is its own entry.
            get { return GameData.BlackMarketData == null ? null : GameData.BlackMarketData.BlackMarketItems; }
        }

        public int GetItemsCount(BlackMarketItem item)
        {
            return GetItemsCount(item.Id);
        }

        /// <summary>
        /// The owned items by id, each id's copies in one box; empty when no data exists.
        /// </summary>
        public Dictionary<int, BmiBox> GetBoughtBoxes()
        {
            // Owned ids [3, 3, 5] give {3: Count 2, 5: Count 1}.
            return BoughtItems == null
                ? new Dictionary<int, BmiBox>()
                : BoughtItems.GroupBy(item => (int)item.Id).ToDictionary(g => g.Key, g => new BmiBox { Count = g.Count() });
        }

        /// <summary>
        /// Counts owned items whose id and box the selector accepts.
        /// </summary>
        public int GetItemsCount(Func<int, BmiBox, bool> selector)
        {
            // With the boxes above, a selector accepting only id 3 sums to 2.
            return GetBoughtBoxes().Where(pair => selector(pair.Key, pair.Value)).Sum(pair => pair.Value.Count);
        }

        /// <summary>
        /// Scans the whole list and counts entries with this id; missing data or a missing list
        /// gives 0.
        /// </summary>
        public int GetItemsCount(int id)
        {
            if (GameData.BlackMarketData == null)
                return 0;

            if (GameData.BlackMarketData.BlackMarketItems == null)
                return 0;

            int c = 0;
            foreach (var item in GameData.BlackMarketData.BlackMarketItems)
            {
                if (item.Id == (BlackMarketItemId) id)
                {
                    c++;
                }
            }
            return c;
        }

        public int GetAllItemsCount()
        {
            return BoughtItems == null ? 0 : BoughtItems.Count;
        }

        public bool HasVipActivatorItem()
        {
            return BoughtVipActivatorExist();
        }

        /// <summary>
        /// True if an owned item is a boost that speeds troops up.
        /// </summary>
        public bool HasSendingTroopsBoostItem()
        {
            // Items whose id has no static type are skipped rather than failing.
            return BoughtItems != null && BoughtItems.Any(item =>
            {
                var type = StaticData.Current.BlackMarketData.GetType((int)item.Id);
                return type != null && type.BoostData != null && type.BoostData.SpeedUpCoeficient > 0.0;
            });
        }

        public bool HasItems(int id)
        {
            return GetItemsCount(id) > 0;
        }

        public bool HasItems(BlackMarketItemId id)
        {
            return HasItems((int)id);
        }

        public bool HasItems(BlackMarketItem item)
        {
            return HasItems(item.Id);
        }

        public bool BoughtVipActivatorExist()
        {
            if (GameData.BlackMarketData == null)
            {
                return false;
            }

            if (GameData.BlackMarketData.BlackMarketItems == null)
            {
                return false;
            }

            foreach (var item in GameData.BlackMarketData.BlackMarketItems)
            {
                var bmi = StaticData.Current.BlackMarketData.GetType((int)item.Id);
                if (bmi != null && bmi.VipActivatorData != null)
                {
                    return true;
                }
            }

            return false;
        }
        #endregion

        public int ResetDailyQuestCount
        {
            get
            {
				// Read from the quest daily data, not the black market data; either level missing
				// gives 0.
				if (GameData.QuestData == null)
				{
					return 0;
				}

                var dailyData = GameData.QuestData.DailyData;
                if (dailyData == null)
                {
                    return 0;
                }

                return dailyData.UsedBlackMarketItemResetDailyCount;
            }
        }

        public int GetPackItemsCount(BlackMarketPackType typeId)
        {
            UserBlackMarketData blackMarketData = GameData.BlackMarketData;
            if (blackMarketData == null || blackMarketData.CountByBlackMarketPackType == null)
            {
                return 0;
            }
            int value;
            // On a missing key TryGetValue leaves value at 0, which is returned.
            blackMarketData.CountByBlackMarketPackType.TryGetValue((int)typeId, out value);
            return value;
        }
    }

    public class BlackMarketWrapper : BlackMarketWrapperReadOnly
    {
        public BlackMarketWrapper(User user, UserWrapper wrapper) : base(user, wrapper)
        {
        }

        /// <summary>
        /// Checks the item's data kinds in a fixed order and applies only the first present one,
        /// recording in the state what UndoActivate needs.
        /// </summary>
        public ItemActivationState ActivateItem(BlackMarketItem item)
        {
            var state = new ItemActivationState(item);
            
            if (item.VipPointsData != null)
            {
                User.Vip.AddPoints(state);
            }
            else if (item.VipActivatorData != null)
            {
                // The activator is refused while the user has no VIP level. The state
                // returns unchanged.
                if (User.Vip.VipLevel == 0)
                {
                    Log.Warn("Cannot activate item.");
                    return state;
                }

                User.Vip.ActivateOrProlongVipStateItem(state);
                User.Units.IncRobberyCounterByVip(state);
            }
            else if (item.ResourcesData != null)
            {
                User.Resources.Add(item.ResourcesData.Resources);
            }
            else if (item.ResourcesBoostData != null)
            {
                var boost = new ResourceMiningBoost();
                boost.TypeId = GetBoostType(item, out boost.BoostPercentage);
                // The boost ends DurationSeconds after the current server UTC time.
                boost.Until = AppModel.ServerTime.UtcNow.AddSeconds(item.ResourcesBoostData.DurationSeconds);
                ConstructionData.AddMiningBoost(boost, false);
            }
            else if (item.ConstructionPointsData != null)
            {
                var points = item.ConstructionPointsData.ConstructionPoints;
                // Points are added only if the total stays within MaxConstructionBlocks. With a
                // cap of 100 and 95 held, 5 points are added but 6 are refused, and the flag stays
                // false.
                if (points + User.Invitation.ConstructionBlocks <= StaticData.Current.MaxConstructionBlocks)
                {
                    User.Invitation.ConstructionBlocks += points;
                    state.ConstructionPointsAdded = true;
                }
            }

            return state;
        }

        /// <summary>
        /// Reverses ActivateItem using the saved state. The VIP branches come first, and resources,
        /// boost and construction points are checked in a separate chain after them.
        /// </summary>
        public void UndoActivate(ItemActivationState state)
        {
            var item = state.Item;
            if (item.VipPointsData != null)
            {
                User.Vip.UndoAddPoints(state);
            }
            else if (item.VipActivatorData != null)
            {
                if (User.Vip.VipLevel == 0)
                {
                    return;
                }
                User.Vip.UndoActivateOrProlongVipStateItem(state);
                User.Units.UndoIncRobberyCounterByVip(state);
            }

            if (item.ResourcesData != null)
            {
                User.Resources.Substract(item.ResourcesData.Resources);
            }
            else if (item.ResourcesBoostData != null)
            {
                var typeId = GetBoostType(item);
                // Removes every mining boost of that type, not only the one this activation added.
                ConstructionData.ResourceMiningBoosts.RemoveAll(b => b.TypeId == typeId);
            }
            else if (item.ConstructionPointsData != null)
            {
                var points = item.ConstructionPointsData.ConstructionPoints;
                // Subtracts only if activation actually added the points, so a refused activation
                // undoes nothing.
                if (state.ConstructionPointsAdded)
                {
                    User.Invitation.ConstructionBlocks -= points;
                }
            }
        }

        public BoostTypeId GetBoostType(BlackMarketItem item)
        {
            int percentage;
            return GetBoostType(item, out percentage);
        }

        /// <summary>
        /// Picks the first positive resource in the order Titanite, Uranium, Money, and uses that
        /// amount, cut to an int, as the percentage. Titanite 0 and Uranium 25 give
        /// ResourcesUranium with 25. Throws ArgumentException without boost data or without any
        /// positive amount.
        /// </summary>
        public BoostTypeId GetBoostType(BlackMarketItem item, out int percentage)
        {
            if (item.ResourcesBoostData == null)
            {
                throw new ArgumentException();
            }

            var res = item.ResourcesBoostData.Resources;
            BoostTypeId result;
            if (res.Titanite > 0)
            {
                result = BoostTypeId.ResourcesTitanite;
                percentage = (int)res.Titanite;
            }
            else if (res.Uranium > 0)
            {
                result = BoostTypeId.ResourcesUranium;
                percentage = (int)res.Uranium;
            }
            else if (res.Money > 0)
            {
                result = BoostTypeId.ResourcesMoney;
                percentage = (int)res.Money;
            }
            else
            {
                throw new ArgumentException();
            }
            return result;
        }

        #region Members 

        /// <summary>
        /// These members share names with the base ones and hide them. Code holding the read-only
        /// type sees only the getters, and the setters create missing data first.
        /// </summary>
        public List<UserBlackMarketItem> BoughtItems
        {
            get { return GameData.BlackMarketData == null ? null : GameData.BlackMarketData.BlackMarketItems; }
            set
            {
                InitializeIfNeeded();
                GameData.BlackMarketData.BlackMarketItems = value;
            }
        }

        public int StrategyTroopsPurchasesCount
        {
            get
            {
                return GameData.BlackMarketData == null
                         ? 0
                         : GameData.BlackMarketData.StrategyTroopsPurchasesCount;
            }
            set
            {
                InitializeIfNeeded();
                GameData.BlackMarketData.StrategyTroopsPurchasesCount = value;
            }
        }

        public int TroopsPurchasesCount
        {
            get
            {
                return GameData.BlackMarketData == null
                         ? 0
                         : GameData.BlackMarketData.TroopsPurchasesCount;
            }
            set
            {
                InitializeIfNeeded();
                GameData.BlackMarketData.TroopsPurchasesCount = value;
            }
        }

        public int DrawingsPurchasesCount
        {
            get
            {
                return GameData.BlackMarketData == null
                         ? 0
                         : GameData.BlackMarketData.DrawingsPurchasesCount;
            }
            set
            {
                InitializeIfNeeded();
                GameData.BlackMarketData.DrawingsPurchasesCount = value;
            }
        }

        public int BuildingsPurchasesCount
        {
            get
            {
                return GameData.BlackMarketData == null
                         ? 0
                         : GameData.BlackMarketData.BuildingsPurchasesCount;
            }
            set
            {
                InitializeIfNeeded();
                GameData.BlackMarketData.BuildingsPurchasesCount = value;
            }
        }

        public int CaravansCapacityPurchasesCount
        {
            get
            {
                return GameData.BlackMarketData == null
                         ? 0
                         : GameData.BlackMarketData.CaravansCapacityPurchasesCount;
            }
            set
            {
                InitializeIfNeeded();
                GameData.BlackMarketData.CaravansCapacityPurchasesCount = value;
            }
        }

        public void AddItems(BlackMarketItem item, int count = 1)
        {
            InitializeIfNeeded();
            AddItems(item.Id, count);
        }

        /// <summary>
        /// Appends count separate copies; a count of 0 or less adds none but still queues
        /// ItemsChanged.
        /// </summary>
        public void AddItems(int id, int count = 1, bool isBought = true)
        {
            InitializeIfNeeded();
            for (int i = 0; i < count; i++)
            {
                GameData.BlackMarketData.BlackMarketItems.Add(new UserBlackMarketItem(id, isBought));
            }

            ItemsChanged.Enqueue();
        }

        /// <summary>
        /// Removes up to count copies, one lookup each; missing copies are skipped silently, so
        /// owning 2 and removing 3 removes 2.
        /// </summary>
        public void RemoveItems(int id, int count = 1)
        {
            InitializeIfNeeded();
            var items = GameData.BlackMarketData.BlackMarketItems;
            for (var i = 0; i < count; i++)
            {
                var index = items.FindIndex(item => (int)item.Id == id);
                if (index >= 0)
                {
                    items.RemoveAt(index);
                }
            }

            ItemsChanged.Enqueue();
        }

        /// <summary>
        /// One owned copy of the item more; the result lets the caller take it back.
        /// </summary>
        public UserBmiData AddItem(int typeId)
        {
            AddItems(typeId);
            return new UserBmiData(typeId, null);
        }

        public UserBmiData AddItem(BlackMarketItem item)
        {
            return AddItem(item.Id);
        }

        public void AddItem(UserBmiData data)
        {
            AddItems(data.TypeId);
        }

        /// <summary>
        /// Uses up one owned copy of the item; throws when the user has none.
        /// </summary>
        public UserBmiData RemoveActiveItem(int typeId)
        {
            // Throws before touching the list, so an owned copy is checked to exist first.
            if (!HasItems(typeId))
                throw new ArgumentException("Not found");

            RemoveItems(typeId);
            return new UserBmiData(typeId, null);
        }

        public UserBmiData RemoveActiveItem(BlackMarketItemId typeId)
        {
            return RemoveActiveItem((int)typeId);
        }

        public void RemoveActiveItem(UserBmiData data)
        {
            RemoveItems(data.TypeId);
        }

        public void RemoveItem(UserBmiData data)
        {
            RemoveItems(data.TypeId);
        }

        /// <summary>
        /// Owned items here carry no end time, so none has run out.
        /// </summary>
        public List<UserBmiData> RemoveAllExpiredItems()
        {
            return new List<UserBmiData>();
        }

        /// <summary>
        /// Only items with resource data are tracked; the list is created on first use and gets the
        /// id appended.
        /// </summary>
        public void IncrementResourcePacksIfNeed(BlackMarketItem item)
        {
            if (item.ResourcesData == null)
            {
                return;
            }            
            
            if (CommonData.BoughtResourceKitIds == null)
            {
                CommonData.BoughtResourceKitIds = new List<int>();
            }
            CommonData.BoughtResourceKitIds.Add(item.Id);
        } 
        
        public void DecrementResourcePacksIfNeed(BlackMarketItem item)
        {
            if (item.ResourcesData == null)
            {
                return;
            }
            
            if (CommonData.BoughtResourceKitIds == null)
            {
                CommonData.BoughtResourceKitIds = new List<int>();
            }

            // List.Remove drops only the first matching id, undoing one increment.
            CommonData.BoughtResourceKitIds.Remove(item.Id);
        }    

        /// <summary>
        /// Creates the data and its item list if absent, so later writes through
        /// GameData.BlackMarketData never meet null.
        /// </summary>
        private void InitializeIfNeeded()
        {
            if (GameData.BlackMarketData == null)
            {
                GameData.BlackMarketData = new UserBlackMarketData();
            }

            if (GameData.BlackMarketData.BlackMarketItems == null)
            {
                GameData.BlackMarketData.BlackMarketItems = new List<UserBlackMarketItem>();
            }
        }
        #endregion
    }
}
