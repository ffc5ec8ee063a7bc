/*
 * Turns black-market items into icon indices, localization keys and display strings. GetItemType
 * sorts an item by which data block it carries, checked in a fixed order. GetResourceTypeId picks
 * one resource from a Resources value. The icon methods bucket boost durations by day count or by
 * time component, and resource packs by amount, throwing on anything unmatched. The methods that
 * return localized text go through Localizer.Instance without a null check, so it must already be
 * initialized.
 */
using System;

using Assets.Model.Common.Localization;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;

namespace Assets.Model.Common.Misc
{
    public static partial class BlackMarketItemHelper
    {
        public enum ItemType
        {
            ResourcesProductionAcceleartion,
            ResourceKit,
            ConstructionBoost,
            ConstructionBlocks,
            VipItems,
            VipActivators,
            VipPoints,
        }

        /// <summary>
        /// A whole-day part equal to this gets the one-day icon and the singular duration key. Any
        /// other day count, including 0, gets the other icon and key.
        /// </summary>
        private const int MinDaysAmount     = 1;           // Минимальное значение дней в конструкторе
        /// <summary>
        /// Packs up to and including this amount use the small-pack icon: 3000 is small and 3001 is
        /// large.
        /// </summary>
        private const int MinResourcePackage = 3000;      // Меньше 3к ресурсов - имитируем конструктор (картинки)

        // resources
        public static ResourceTypeId GetResourceTypeId(Resources resources)
        {
            // The first positive field wins, in the order Money, Uranium, GoldMoney, Titanite.
            // Money 0, Uranium 50, Titanite 20 gives Uranium; all zero gives Undefined.
            if (resources.Money > 0)
            {
                return ResourceTypeId.Money;
            }

            if (resources.Uranium > 0)
            {
                return ResourceTypeId.Uranium;
            }

            if (resources.GoldMoney > 0)
            {
               return ResourceTypeId.GoldMoney;
            }

            return resources.Titanite > 0 ? ResourceTypeId.Titanite : ResourceTypeId.Undefined;
        }

        /// <summary>
        /// Checks each level for null, so an item without resource data gives false instead of
        /// throwing.
        /// </summary>
        public static bool IsGoldMoneyItem(BlackMarketItem item)
        {
            return item.ResourcesData != null && item.ResourcesData.Resources != null &&
                   item.ResourcesData.Resources.GoldMoney > 0;
        }

        /// <summary>
        /// Icon indices come in groups of four per resource: Money 0–3, Titanite 4–7, Uranium 8–11,
        /// and GoldMoney always 12. Within a group, ResourcesBoostData is checked before
        /// ResourcesData. For example, a two-day Uranium boost gives 9 and a 3000-unit Titanite
        /// pack gives 6. An item with neither block, or any other type id, ends at the throw.
        /// </summary>
        public static int GetResourceItemIconId(ResourceTypeId typeId, BlackMarketItem item)
        {
            switch (typeId)
            {
                case ResourceTypeId.Money:
                    if (item.ResourcesBoostData != null)
                    {
                        var timeSpan = TimeSpan.FromSeconds(item.ResourcesBoostData.DurationSeconds);
                        return timeSpan.Days == MinDaysAmount ? 0 : 1;
                    }
                    if (item.ResourcesData != null)
                    {
                        // The amount is cast to int before it is compared with MinResourcePackage.
                        var resAmount = item.ResourcesData.Resources.GetAny();
                        return (int)resAmount <= MinResourcePackage ? 2 : 3;
                    }
                    break;
                case ResourceTypeId.Titanite:
                    if (item.ResourcesBoostData != null)
                    {
                        var timeSpan = TimeSpan.FromSeconds(item.ResourcesBoostData.DurationSeconds);
                        return timeSpan.Days == MinDaysAmount ? 4 : 5;
                    }
                    if (item.ResourcesData != null)
                    {
                        var resAmount = item.ResourcesData.Resources.GetAny();
                        return (int)resAmount <= MinResourcePackage ? 6 : 7;
                    }
                    break;
                case ResourceTypeId.Uranium:
                    if (item.ResourcesBoostData != null)
                    {
                        var timeSpan = TimeSpan.FromSeconds(item.ResourcesBoostData.DurationSeconds);
                        return timeSpan.Days == MinDaysAmount ? 8 : 9;
                    }
                    if (item.ResourcesData != null)
                    {
                        var resAmount = item.ResourcesData.Resources.GetAny();
                        return (int)resAmount <= MinResourcePackage ? 10 : 11;
                    }
                    break;
                case ResourceTypeId.GoldMoney:
                    return 12;
            }
            throw new Exception("Undeffined resource item in black market");
        }

        /// <summary>
        /// Tests the Minutes component, then Hours, then Days, rather than the total length. So 300
        /// s gives 2, 4 hours gives 7 and 1 day gives 10. 1 hour 5 minutes matches Minutes == 5 and
        /// gives 2. Any duration not matched throws.
        /// </summary>
        public static int GetAccelerationBoostIconId(BlackMarketItem item)
        {
            if (item.BoostData == null)
            {
                throw new Exception("BlackMarkeItem BoostData is null");
            }
            var timeSpan = TimeSpan.FromSeconds(item.BoostData.TimeSeconds);
            
            if (timeSpan.Minutes == 1) return 0;
            if (timeSpan.Minutes == 3) return 1;
            if (timeSpan.Minutes == 5) return 2;
            if (timeSpan.Minutes == 10) return 3;
            if (timeSpan.Minutes == 15) return 4;
            if (timeSpan.Minutes == 30) return 5;
            if (timeSpan.Hours == 1) return 6;
            if (timeSpan.Hours == 4) return 7;
            if (timeSpan.Hours == 8) return 8;
            if (timeSpan.Hours == 12) return 9;
            if (timeSpan.Days == 1) return 10; 

            throw new Exception("BlackMarkeItem unknown construction acceleration boost");
        }
        /// <summary>
        /// Only these three groups have a title key. All other ItemType values return an empty
        /// string.
        /// </summary>
        public static string GetGroupTitle(ItemType boostType)
        {
            switch (boostType)
            {
                case ItemType.ResourcesProductionAcceleartion:
                    return "forms-blackMarket-items-resourceProductionAccelerationTitle";
                case ItemType.ResourceKit:
                    return "forms-blackMarket-items-resourceKitTitle";
                case ItemType.ConstructionBoost:
                    return "forms-blackMarket-items-constructionBoostTitle";
                default:
                    return string.Empty;
            }
        }
        /// <summary>
        /// GoldMoney and Undefined have no title key here and return an empty string.
        /// </summary>
        public static string GetTitle(ResourceTypeId resourceTypeId)
        {
            switch (resourceTypeId)
            {
                case ResourceTypeId.Titanite:
                    return "forms-blackMarket-items-titaniteTitle";
                case ResourceTypeId.Uranium:
                    return "forms-blackMarket-items-uraniumTitle";
                case ResourceTypeId.Money:
                    return "forms-blackMarket-items-moneyTitle";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// 86400 s selects the one-day key and 259200 s (3 days) the several-days key, each
        /// localized with the day count. The result is the localized resource title, then a space,
        /// then the duration inside a "[FEFDD4]…[-]" pair.
        /// </summary>
        public static string GetBoostTitle(double seconds, ResourceTypeId resourceTypeId)
        {
            var timeSpan = TimeSpan.FromSeconds(seconds);
            var localizedValue = timeSpan.Days == MinDaysAmount ? "forms-blackMarket-boostDuration-oneDay" : "forms-blackMarket-boostDuration-severalDays";
            var boostText = Localizer.Instance.Localize(localizedValue, timeSpan.Days);
            return string.Format("{0} {1}{2}[-]", Localizer.Instance.Localize(GetTitle(resourceTypeId)), "[FEFDD4]", boostText);
        }

        public static string GetResKitValueTitle(ResourceTypeId resourceTypeId)
        {
            switch (resourceTypeId)
            {
                case ResourceTypeId.Titanite:
                    return "forms-blackMarket-resourceKit-steel";
                case ResourceTypeId.Uranium:
                    return "forms-blackMarket-resourceKit-gold";
                case ResourceTypeId.Money:
                    return "forms-blackMarket-resourceKit-meat";
                case ResourceTypeId.GoldMoney:
                    return "forms-blackMarket-resourceKit-crystals";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Resource boosts take precedence over construction boosts, and both over the VIP-items
        /// message, which is localized with item.Name. Every other item returns an empty string.
        /// </summary>
        public static string GetOnSuccesBuyMessage(BlackMarketItem item, ItemType? itemType)
        {
            if (item.ResourcesBoostData != null)
            {
                return Localizer.Instance.Localize("forms-blackMarket-items-resourceAccelerationBoost-onSuccessBuyMessage");
            }
            if (item.BoostData != null)
            {
                return Localizer.Instance.Localize("forms-blackMarket-items-constructionAccelerationBoost-onSuccessBuyMessage");
            }
            if (itemType != null && itemType == ItemType.VipItems)
            {
                return Localizer.Instance.Localize("popup-blackMarket-purchaseSuccess", item.Name);
            }
            return string.Empty;
        }

        /// <summary>
        /// Needs ResourcesBoostData and its Resources to be set; otherwise it throws
        /// NullReferenceException.
        /// </summary>
        public static string GetResourceBoostTitle(BlackMarketItem item)
        {
            return Localizer.Instance.Localize("forms-blackMarket-items-accelerationBoostDuration", item.ResourcesBoostData.Resources.GetAny());
        }

        /// <summary>
        /// Gives GetAny's amount, a space, then the localized kit name for the resource type.
        /// </summary>
        public static string GetResourceKitTitle(BlackMarketItem item, ResourceTypeId resourceTypeId)
        {
            return string.Format("{0} {1}", item.ResourcesData.Resources.GetAny(),
                Localizer.Instance.Localize(GetResKitValueTitle(resourceTypeId)));
        }

        /// <summary>
        /// Order matters: an item with both ResourcesBoostData and ResourcesData counts as
        /// ResourcesProductionAcceleartion, not ResourceKit. An item with none of the checked
        /// blocks falls through to VipItems, and a null item gives null.
        /// </summary>
        public static ItemType? GetItemType(BlackMarketItem item)
        {
            if (item == null)
            {
                return null;
            }

            if (item.ResourcesBoostData != null)
            {
                return ItemType.ResourcesProductionAcceleartion;
            }

            if (item.ConstructionPointsData != null)
            {
                return ItemType.ConstructionBlocks;
            }

            if (item.ResourcesData != null)
            {
                return ItemType.ResourceKit;
            }
            
            if (item.BoostData != null)
            {
               return ItemType.ConstructionBoost;
            }

            if (item.VipActivatorData != null)
            {
                return ItemType.VipActivators;
            }
            if (item.VipPointsData != null)
            {
                return ItemType.VipPoints;
            }
            return ItemType.VipItems;
        }
        
        /// <summary>
        /// A null item gives an empty string. A non-null item without BoostData throws
        /// NullReferenceException.
        /// </summary>
        public static string GetConstructionTimeAcceleration(BlackMarketItem item)
        {
            return item != null ? DateFormatHelper.GetDateTimeString(TimeSpan.FromSeconds(item.BoostData.TimeSeconds), DateFormatModes.Full, false, true) : string.Empty;
        }

        /// <summary>
        /// The resource a boost item raises, or null when it names none.
        /// </summary>
        public static ResourceTypeId? GetResourceBoostTypeId(Resources resources)
        {
            // A null Resources and one with no positive field both end as null.
            var typeId = resources == null ? ResourceTypeId.Undefined : GetResourceTypeId(resources);
            return typeId == ResourceTypeId.Undefined ? (ResourceTypeId?) null : typeId;
        }

        public static string GetUsualPeriodString(TimeSpan period)
        {
            return period.GetDateTimeString(DateFormatModes.Full);
        }
    }
}
