/*
 * Read-only queries over a user's black market purchases: purchase counters, bought resource kits,
 * active item counts and pack counts. Each falls back to zero, false or null when the user data
 * behind it is missing. Item counts go through BoughtItems, a dictionary from item type id to
 * BmiBox, and count only what GetAciveCount reports at the game data's NormalizationTime. Type ids
 * are resolved to item definitions through StaticData.Current. The constructor also builds the
 * appliers, which this class only stores for subclasses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Dependencies.Logging;
using Assets.Model.Common.Events;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Appliers;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Gameplay.Users.Data;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Users;

namespace Assets.Model.Base.Gameplay.Shop.BlackMarket
{
    public abstract class BlackMarketWrapperReadOnly
    {
        protected static readonly ILog Log = LogManager.GetLogger (MethodBase.GetCurrentMethod().DeclaringType);

        protected readonly ItemApplier[] Appliers;
        protected readonly UserGameData GameData;
        protected readonly UserCommonData CommonData;
        protected readonly UserWrapper User;

        public UserEvent ItemsChanged = new UserEvent("BlackMarketWrapper.ItemsChanged");

        public UserEvent ResourcePacksLimitChanged = new UserEvent("BlackMarketWrapper.ResourcePacksLimitChanged");

        /// <summary>
        /// This counter and the next two read zero while GameData.BlackMarketData is null, so
        /// callers need no null check.
        /// </summary>
        public int StrategyTroopsPurchasesCount
        {
            get
            {
                return (GameData.BlackMarketData != null ? GameData.BlackMarketData.StrategyTroopsPurchasesCount : 0);
            }
        }

        public int TroopsPurchasesCount
        {
            get
            {
                return (GameData.BlackMarketData != null ? GameData.BlackMarketData.TroopsPurchasesCount : 0);
            }
        }

        public int DrawingsPurchasesCount
        {
            get
            {
                return (GameData.BlackMarketData != null ? GameData.BlackMarketData.DrawingsPurchasesCount : 0);
            }
        }

        public int BoughtResourceItemsCount
        {
            get
            {
                return CommonData.BoughtResourceKitIds != null ? CommonData.BoughtResourceKitIds.Count : 0;
            }
        }

        /// <summary>
        /// Returns null rather than an empty dictionary when there is no black market data, which
        /// is why the counting methods below check for both null and empty.
        /// </summary>
        public Dictionary<int, BmiBox> BoughtItems
        {
            get
            {
                return GameData.BlackMarketData != null ? GameData.BlackMarketData.BoxesItems : null;
            }
        }

        public int BoughtLimitedResourceItemsCount
        {
            get
            {
                if (CommonData.BoughtResourceKitIds == null)
                {
                    return 0;
                }
                // Counts only bought kit ids whose definition exists and grants no construction
                // items (ConstructionItems at or below 0.0); ids missing from static data are not
                // counted. Example: kits with ConstructionItems 0 and 5 plus one unknown id give
                // 1.
                return CommonData.BoughtResourceKitIds.Count((int i) =>
                {
                    BlackMarketItem type = StaticData.Current.BlackMarketData.GetType(i);
                    return !(type == null) && type.ResourcesData.Resources.ConstructionItems <= 0.0;
                });
            }
        }

        /// <summary>
        /// Returns 0 if either the quest data or its daily data is missing.
        /// </summary>
        public int ResetDailyQuestCount
        {
            get
            {
				if (GameData.QuestData == null)
				{
					return 0;
				}

                DailyData dailyData = GameData.QuestData.DailyData;
                if (dailyData == null)
                {
                    return 0;
                }

                return dailyData.UsedBlackMarketItemResetDailyCount;
            }
        }

        /// <summary>
        /// Both data objects pass through MustBeUpdatable before they are stored; wrapper is kept
        /// as User and handed to every applier.
        /// </summary>
        protected BlackMarketWrapperReadOnly(User user, UserWrapper wrapper)
        {
            GameData = user.GameData.MustBeUpdatable();
            CommonData = user.GameData.CommonData.MustBeUpdatable();
            User = wrapper;
            // Each applier gets the same User and GameData references as this wrapper.
            Appliers = new ItemApplier[]
            {
                new ConstructionPointsApplier(User, GameData),
                new ConstructionWorkersApplier(User, GameData),
                new ResourceConsumptionApplier(User, GameData),
                new ResourcesApplier(User, GameData),
                new ResourcesBoostApplier(User, GameData),
                new StaticBonusPackApplier(User, GameData),
                new VipActivatorApplier(User, GameData),
                new VipPointsApplier(User, GameData),
                new BluelightApplier(User, GameData),
                new AdditionalRaidLocationsApplier(User, GameData)
            };
        }

        /// <summary>
        /// A missing data object, a missing dictionary or an absent id all give 0, so a
        /// never-bought id reads as 0 rather than failing.
        /// </summary>
        public int GetPurchasedItemsCount(int id)
        {
            if (GameData.BlackMarketData == null)
            {
                return 0;
            }
            int value;
            if (GameData.BlackMarketData.PurchaseCountById == null || !GameData.BlackMarketData.PurchaseCountById.TryGetValue(id, out value))
            {
                return 0;
            }
            return value;
        }

        /// <summary>
        /// Проверяет наличие предмета
        /// </summary>
        /// <param name="typeId">Id типа предмета</param>
        /// <returns>true если есть хотя бы один активный предмет этого типа</returns>
        public bool HasItems(int typeId)
        {
            // An id unknown to static data gives false before bought items are looked at.
            BlackMarketItem type = StaticData.Current.BlackMarketData.GetType(typeId);
            if (type == null)
            {
                return false;
            }
            return HasItems(type);
        }

        /// <summary>
        /// item must not be null, since its Id is read directly.
        /// </summary>
        public bool HasItems(BlackMarketItem item)
        {
            return GetItemsCount(item.Id) > 0;
        }

        /// <summary>
        /// The count comes from this id's box at GameData.NormalizationTime; an id with no box
        /// counts 0.
        /// </summary>
        public int GetItemsCount(int typeId)
        {
            BmiBox bmiBox = GetBmiBox(typeId);
            return (bmiBox != null) ? bmiBox.GetAciveCount(GameData.NormalizationTime) : 0;
        }

        public int GetItemsCount(BlackMarketItem item)
        {
            return GetItemsCount(item.Id);
        }

        /// <summary>
        /// Sums active counts over the boxes the selector accepts; the selector gets the type id
        /// and the box, so it can filter by static item data, as the Has methods below do. Example:
        /// boxes with active counts 2 and 3, with only the first accepted, give 2.
        /// </summary>
        public int GetItemsCount(Func<int, BmiBox, bool> selector)
        {
            if (BoughtItems == null || BoughtItems.Count == 0)
            {
                return 0;
            }
            int activeCount = 0;
            foreach (KeyValuePair<int, BmiBox> item in BoughtItems)
            {
                int key = item.Key;
                BmiBox value = item.Value;
                if (!selector(key, value))
                {
                    continue;
                }
                activeCount += value.GetAciveCount(GameData.NormalizationTime);
            }
            return activeCount;
        }

        /// <summary>
        /// Same sum as the selector overload, with every box accepted.
        /// </summary>
        public int GetAllItemsCount()
        {
            if (BoughtItems == null || BoughtItems.Count == 0)
            {
                return 0;
            }
            int activeCount = 0;
            foreach (KeyValuePair<int, BmiBox> boughtItem in BoughtItems)
            {
                BmiBox value = boughtItem.Value;
                activeCount += value.GetAciveCount(GameData.NormalizationTime);
            }
            return activeCount;
        }

        /// <summary>
        /// Returns null for missing data, an empty dictionary or an absent id, because TryGetValue
        /// leaves value null on a miss.
        /// </summary>
        public BmiBox GetBmiBox(int typeId)
        {
            if (BoughtItems == null || BoughtItems.Count == 0)
            {
                return null;
            }
            BmiBox value;
            BoughtItems.TryGetValue(typeId, out value);
            return value;
        }

        /// <summary>
        /// True when any active bought item has VipActivatorData in its definition; ids not found
        /// in static data are skipped.
        /// </summary>
        public bool HasVipActivatorItem()
        {
            return GetItemsCount((int typeId, BmiBox box) =>
            {
                BlackMarketItem type = StaticData.Current.BlackMarketData.GetType(typeId);
                return type != null && type.VipActivatorData != null;
            }) > 0;
        }

        /// <summary>
        /// Same test as above, for VipPointsData.
        /// </summary>
        public bool HasVipPointsItem()
        {
            return GetItemsCount((int typeId, BmiBox box) =>
            {
                BlackMarketItem type = StaticData.Current.BlackMarketData.GetType(typeId);
                return type != null && type.VipPointsData != null;
            }) > 0;
        }
		
		/// <summary>
		/// Only boost items with a positive SpeedUpCoeficient count.
		/// </summary>
		public bool HasSendingTroopsBoostItem()
		{
			return GetItemsCount((int typeId, BmiBox box) =>
			                     {
				BlackMarketItem type = StaticData.Current.BlackMarketData.GetType(typeId);
				return type != null && type.BoostData != null && type.BoostData.SpeedUpCoeficient > 0.0;
			}) > 0;
		}

        /// <summary>
        /// A null requirement counts as met, but missing black market data fails even for an empty
        /// dictionary. Each key is cast to BlackMarketPackType and must hold at least its count.
        /// Example: {1: 2} passes with a stored count of 3 and fails with 1.
        /// </summary>
        public bool HasPackItems(Dictionary<int, int> packsItems)
        {
            if (packsItems == null)
            {
                return true;
            }
            UserBlackMarketData blackMarketData = GameData.BlackMarketData;
            if (blackMarketData == null)
            {
                return false;
            }
            foreach (KeyValuePair<int, int> packItem in packsItems)
            {
                BlackMarketPackType typeId = (BlackMarketPackType)packItem.Key;
                int count = packItem.Value;
                if (!HasPackItems(typeId, count))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Pack counts are keyed by the enum's int value; a missing data object, dictionary or key
        /// gives 0, since TryGetValue leaves value at 0.
        /// </summary>
        public int GetPackItemsCount(BlackMarketPackType typeId)
        {
            UserBlackMarketData blackMarketData = GameData.BlackMarketData;
            if (blackMarketData == null || blackMarketData.CountByBlackMarketPackType == null)
            {
                return 0;
            }
            int value;
            blackMarketData.CountByBlackMarketPackType.TryGetValue((int)typeId, out value);
            return value;
        }

        /// <summary>
        /// The comparison is at-least, so a count of 0 or less is met even when nothing was bought.
        /// </summary>
        public bool HasPackItems(BlackMarketPackType typeId, int count)
        {
            return GetPackItemsCount(typeId) >= count;
        }
    }
}
