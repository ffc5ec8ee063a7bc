/*
 * Classifies black market items and derives their icon indexes, localization keys, titles,
 * purchase messages and storage overflow. GetItemType and GetResourceTypeId choose a category by
 * checking data fields in a fixed priority order. The icon methods turn amounts or durations into
 * small or large icon indexes, and the title methods turn categories into keys that are localized
 * through Localizer.Instance. CheckStoreCapacity is the only method that reads the current user;
 * it compares a resource kit against the user's stored amounts and limits. The icon methods throw
 * on combinations they don't recognize, while the key-mapping methods fall back to an empty
 * string.
 */
using System;
using System.Linq;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Static.Data;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Common;
using Assets.ViewModel.Base.Common.Misc;

namespace Assets.Model.Base.Common.Misc
{
    /// <summary>
    /// Result of CheckStoreCapacity: the amount that would go over the limit, a display message and
    /// a building name. When nothing overflows, Res stays empty and the two strings stay unset.
    /// </summary>
    public class LostResourcesParams
    {
        public Resources Res;
        public string Message;
        public string BuildingName;
    }

    public static class BlackMarketItemHelper
    {
        /// <summary>
        /// IconId stays at 0 for boosts of up to 25 percent and is set to 1 for boosts of up to 50
        /// percent.
        /// </summary>
        public class SendingTroopsBoostValues
        {
            public int IconId;
            public string BoostExplanation;
            public string BoostName;
        }

        /// <summary>
        /// Returned by GetItemType, which falls back to VipItems when none of the other data fields
        /// is set.
        /// </summary>
        public enum ItemType
        {
            ResourcesProductionAcceleartion,
            ResourceKit,
            ConstructionBoost,
            ConstructionBlocks,
            MovementBoost,
            VipItems,
            VipActivators,
            VipPoints,
            MissionChests
        }

        /// <summary>
        /// Boost durations whose whole-day part is at most this count get the smaller acceleration
        /// icon of their pair.
        /// </summary>
        private const int MinDaysAmount = 1;

        /// <summary>
        /// Resource kits whose amount is at or below this value get the smaller icon of their pair.
        /// </summary>
        private const int MinResourcePackage = 3000;

        public static ResourceTypeId GetResourceTypeId(Resources resources)
        {
            // Checked in priority order Money, Uranium, GoldMoney, Titanite, so a bundle with
            // several positive amounts takes the first match. All amounts at zero or below give
            // None.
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
            return resources.Titanite > 0 ? ResourceTypeId.Titanite : ResourceTypeId.None;
        }

        public static bool IsGoldMoneyItem(BlackMarketItem item)
        {
            // Null data or null resources count as "not a gold money item" instead of throwing.
            return item.ResourcesData != null && item.ResourcesData.Resources != null && item.ResourcesData.Resources.GoldMoney > 0;
        }

        public static int GetResourceItemIconId(ResourceTypeId typeId, BlackMarketItem item)
        {
            // Each resource has a small/large icon pair: Money 0/1, Titanite 2/3, Uranium 4/5.
            // GoldMoney is always 6. Example: 3000 titanite gives 2 and 3001 gives 3. A null
            // ResourcesData, or any other type, ends at the exception below.
            switch (typeId)
            {
                case ResourceTypeId.Money:
                    if (item.ResourcesData != null)
                    {
                        var countMoney = item.ResourcesData.Resources.GetAny();
                        return (int) countMoney <= MinResourcePackage ? 0 : 1;
                    }
                    break;
                case ResourceTypeId.Titanite:
                    if (item.ResourcesData != null)
                    {
                        var countTitanite = item.ResourcesData.Resources.GetAny();
                        return (int)countTitanite <= MinResourcePackage ? 2 : 3;
                    }
                    break;
                case ResourceTypeId.Uranium:
                    if (item.ResourcesData != null)
                    {
                        var countUranium = item.ResourcesData.Resources.GetAny();
                        return (int)countUranium <= MinResourcePackage ? 4 : 5;
                    }
                    break;
                case ResourceTypeId.GoldMoney:
                    return 6;
            }
            throw new Exception("Undeffined resource item in black market");
        }

        public static int GetResourceAccelerationIconId(ResourceTypeId typeId, BlackMarketItem item)
        {
            // Compares the whole-day part of the duration. So 36 hours (1 day) still counts as
            // short and gives 0, 2 or 4, while 48 hours gives 1, 3 or 5. GoldMoney and None have
            // no acceleration icons and throw.
            switch (typeId)
            {
                case ResourceTypeId.Money:
                    if (item.ResourcesBoostData != null)
                    {
                        var countMoney = item.ResourcesBoostData.DurationSeconds;
                        return TimeSpan.FromSeconds(countMoney).Days <= MinDaysAmount ? 0 : 1;
                    }
                    break;
                case ResourceTypeId.Titanite:
                    if (item.ResourcesBoostData != null)
                    {
                        var countTimanite = item.ResourcesBoostData.DurationSeconds;
                        return TimeSpan.FromSeconds(countTimanite).Days <= MinDaysAmount ? 2 : 3;
                    }
                    break;
                case ResourceTypeId.Uranium:
                    if (item.ResourcesBoostData != null)
                    {
                        var countUranium = item.ResourcesBoostData.DurationSeconds;
                        return TimeSpan.FromSeconds(countUranium).Days <= MinDaysAmount ? 4 : 5;
                    }
                    break;
            }
            throw new Exception("Undeffined resource item in black market");
        }

        public static int GetAccelerationBoostIconId(BlackMarketItem item)
        {
            if (item.BoostData == null)
            {
                throw new Exception("BlackMarkeItem BoostData is null");
            }

            var duration = TimeSpan.FromSeconds(item.BoostData.TimeSeconds);

            // The checks compare TimeSpan components, not totals, and run in this order. An exact
            // 4-hour boost has Minutes 0 and Hours 4, so it returns 7. An exact day has Minutes 0
            // and Hours 0, so it returns 10. A duration matching none of the listed components
            // throws.
            if (duration.Minutes == 1)
            {
                return 0;
            }
            if (duration.Minutes == 3)
            {
                return 1;
            }
            if (duration.Minutes == 5)
            {
                return 2;
            }
            if (duration.Minutes == 10)
            {
                return 3;
            }
            if (duration.Minutes == 15)
            {
                return 4;
            }
            if (duration.Minutes == 30)
            {
                return 5;
            }
            if (duration.Hours == 1)
            {
                return 6;
            }
            if (duration.Hours == 4)
            {
                return 7;
            }
            if (duration.Hours == 8)
            {
                return 8;
            }
            if (duration.Hours == 12)
            {
                return 9;
            }
            if (duration.Days == 1)
            {
                return 10;
            }
            throw new Exception("BlackMarkeItem unknown construction acceleration boost");
        }

        public static bool CheckResoursPackDayLimit(UserReadContext user)
        {
            // Uses the first limit entry, in list order, whose UpperUserLevel is at or above the
            // user's level. First throws InvalidOperationException when no entry qualifies.
            var maxAmountPerDay =
                StaticData.Current.ResourcesKitsLimits.First(l => user.Experience.Level <= l.UpperUserLevel).MaxKitsBoughtPerDay;
            // Returns true once the day's purchases reach or pass the maximum; for example, a
            // maximum of 5 with 5 bought returns true.
            return maxAmountPerDay - user.BlackMarket.BoughtResourceItemsCount <= 0;
        }

        public static string GetItemsAmountInStorageString(int amount)
        {
            // Zero stock shows nothing instead of a zero count.
            return amount == 0
                    ? string.Empty
                    : Localizer.Instance.Localize("forms-blackMarket-items-inStock", amount);
        }

        public static string GetGroupTitle(ItemType boostType)
        {
            // Returns keys, not text. ConstructionBlocks, the VIP groups and MissionChests have no
            // title key and give an empty string.
            switch (boostType)
            {
                case ItemType.ResourcesProductionAcceleartion:
                    return "forms-blackMarket-items-resourceProductionAccelerationTitle";
                case ItemType.ResourceKit:
                    return "forms-blackMarket-items-resourceKitTitle";
                case ItemType.ConstructionBoost:
                    return "forms-blackMarket-items-constructionBoostTitle";
                case ItemType.MovementBoost:
                    return "forms-blackMarket-items-sendingTroopsBoostsTitle";
                default:
                    return string.Empty;
            }
        }

        public static string GetTitle(ResourceTypeId resourceTypeId)
        {
            // Returns a localization key. GoldMoney and None have no title key here.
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

        public static string GetBoostTitle(double seconds, ResourceTypeId resourceTypeId)
        {
            var time = TimeSpan.FromSeconds(seconds);
            // Only the whole-day part is used, so 36 hours shows as one day. Zero days picks the
            // several-days key.
            var daysAmount = time.Days == 1
                ? "forms-blackMarket-boostDuration-oneDay"
                : "forms-blackMarket-boostDuration-severalDays";
            var daysCount = Localizer.Instance.Localize(daysAmount, time.Days);
            // The localized day count is wrapped in inline color markup after the localized
            // resource title.
            return string.Format("{0} [FEFDD4]{1}[-]", Localizer.Instance.Localize(GetTitle(resourceTypeId)), daysCount);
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

        public static string GetOnSuccesBuyMessage(BlackMarketItem item, ItemType? itemType)
        {
            // Checked in this order, so an item with both resource boost data and construction
            // boost data gets the resource acceleration message. Items that are neither kind of
            // boost and not VipItems get an empty string.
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

        public static string GetResourceBoostTitle(BlackMarketItem item)
        {
            // Requires ResourcesBoostData with its Resources set; there is no null check here.
            return Localizer.Instance.Localize("forms-blackMarket-items-accelerationBoostDuration", item.ResourcesBoostData.Resources.GetAny());
        }

        public static string GetResourceKitTitle(BlackMarketItem item, ResourceTypeId resourceTypeId)
        {
            // Requires ResourcesData. The result is the amount followed by the localized resource
            // name, e.g. 3000 and then the kit label.
            return string.Format("{0} {1}", item.ResourcesData.Resources.GetAny(), Localizer.Instance.Localize(GetResKitValueTitle(resourceTypeId)));
        }

        public static ItemType? GetItemType(BlackMarketItem item)
        {
            // The order decides the category when several data fields are set. Resource boost wins
            // over construction points, resource kit, timed boost, speed boost, VIP activators,
            // VIP points and bonus packs. A boost with both positive time and positive speed-up
            // counts as ConstructionBoost.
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
            if (item.BoostData != null && item.BoostData.TimeSeconds > 0)
            {
                return ItemType.ConstructionBoost;
            }
            if (item.BoostData != null && item.BoostData.SpeedUpCoeficient > 0)
            {
                return ItemType.MovementBoost;
            }
            if (item.VipActivatorData != null)
            {
                return ItemType.VipActivators;
            }
            if (item.VipPointsData != null)
            {
                return ItemType.VipPoints;
            }
            if (item.StaticBonusPackData != null)
            {
                return ItemType.MissionChests;
            }
            // An item with none of the checked data fields falls through to VipItems.
            return ItemType.VipItems;
        }

        public static string GetConstructionTimeAcceleration(BlackMarketItem item)
        {
            // A null item gives an empty string, but a non-null item must carry BoostData.
            if (item == null)
            {
                return string.Empty;
            }
            return DateFormatHelper.GetDateTimeString(TimeSpan.FromSeconds(item.BoostData.TimeSeconds),
                                                          DateFormatModes.Full,
                                                          false,
                                                          true);
        }

        public static SendingTroopsBoostValues GetSendingTroopsBoostValues(BlackMarketItem item)
        {
            if (item.BoostData == null)
            {
                throw new Exception("BlackMarkeItem(boost sending troops) BoostData is null");
            }

            // A non-positive speed-up means this is not a sending-troops boost, so null is
            // returned rather than an exception thrown.
            if (item.BoostData.SpeedUpCoeficient <= 0)
            {
                return null;
            }


            // The stored coefficient is inverted to get the boost share. SpeedUpCoeficient 0.75
            // gives 0.25, shown as 25 percent with icon 0; 0.6 gives 0.4, shown as 40 percent with
            // icon 1. Shares above 0.5 throw below.
            var coeficient = 1 - item.BoostData.SpeedUpCoeficient;
            var boostPercent = coeficient * 100;
            if (coeficient <= 0.25)
            {
                return new SendingTroopsBoostValues
                {
                    BoostExplanation = Localizer.Instance.Localize("forms-blackMarket-item-sendingTroopsQuarterBoostExplanation"),
                    BoostName = Localizer.Instance.Localize("forms-blackMarket-item-sendingTroopsBoostName", boostPercent)
                };
            }
            if (coeficient <= 0.5)
            {
                return new SendingTroopsBoostValues
                {
                    IconId = 1,
                    BoostExplanation = Localizer.Instance.Localize("forms-blackMarket-item-sendingTroopsHalfBoostExplanation"),
                    BoostName = Localizer.Instance.Localize("forms-blackMarket-item-sendingTroopsBoostName", boostPercent)
                };
            }

            throw new Exception("BlackMarkeItem(boost sending troops) unknown construction acceleration boost");

        }

        public static LostResourcesParams CheckStoreCapacity(BlackMarketItem item, bool formatString = false)
        {
            // The resource type is taken from the kit's own resources, so ResourcesData must be
            // set.
            var typeId = item.ResourcesData.Resources.ToResourcesType();
            var result = new LostResourcesParams
            {
                Res = new Resources()
            };

            // The user context is opened only for this comparison and is disposed when the switch
            // ends.
            using (var user = AppModel.ReadUser())
            {
                // Resource types other than these three, including GoldMoney, leave the result
                // with an empty Res and no message.
                switch (typeId)
                {
                    case ResourceTypeId.Money:
                        // Overflow is the kit amount plus the current stored amount minus the
                        // limit, cast to int. Example: limit 10000, stored 9000 and kit 3000 give
                        // 2000. A result of zero or below leaves this resource untouched.
                        int deltaMoney = (int)(item.ResourcesData.Resources.Money + user.Resources.Raw.Money - user.Resources.ResourcesLimit.Money);
                        if (deltaMoney > 0)
                        {
                            result.BuildingName = (string)StaticData.GetObjectType(109).Name;
                            result.Res.Money = deltaMoney;
                            // With formatString set, the localized color template supplies the
                            // format; otherwise a plain "{0} {1}" amount-and-name pair is used.
                            string meat = formatString ? Localizer.Instance.Localize("controls-resourceItem-meatColorCode") : "{0} {1}";
                            result.Message = string.Format(meat, deltaMoney, Localizer.Instance.Localize("forms-blackMarket-resourceKit-meat"));
                        }
                        break;

                    case ResourceTypeId.Titanite:
                        int deltaSteel = (int)(item.ResourcesData.Resources.Titanite + user.Resources.Raw.Titanite - user.Resources.ResourcesLimit.Titanite);
                        if (deltaSteel > 0)
                        {
                            result.BuildingName = (string)StaticData.GetObjectType(108).Name;
                            result.Res.Titanite = deltaSteel;
                            string steel = formatString ? Localizer.Instance.Localize("controls-resourceItem-steelColorCode") : "{0} {1}";
                            result.Message = string.Format(steel, deltaSteel, Localizer.Instance.Localize("forms-blackMarket-resourceKit-steel"));
                        }
                        break;

                    case ResourceTypeId.Uranium:
                        int deltaGold = (int)(item.ResourcesData.Resources.Uranium + user.Resources.Raw.Uranium - user.Resources.ResourcesLimit.Uranium);
                        if (deltaGold > 0)
                        {
                            result.BuildingName = (string)StaticData.GetObjectType(108).Name;
                            result.Res.Uranium = deltaGold;
                            string uranium = formatString ? Localizer.Instance.Localize("controls-resourceItem-goldColorCode") : "{0} {1}";
                            result.Message = string.Format(uranium, deltaGold, Localizer.Instance.Localize("forms-blackMarket-resourceKit-gold"));
                        }
                        break;
                }
            }
            return result;
        }

        public static StaticBonusType? GetStaticBonusType(BlackMarketItemId id)
        {
            // Only the four alliance mission pack steps map to a bonus type; every other id gives
            // null.
            switch (id)
            {
                case BlackMarketItemId.StaticBonusPackAllianceMissionStep1:
                    return StaticBonusType.Silver;
                case BlackMarketItemId.StaticBonusPackAllianceMissionStep2:
                    return StaticBonusType.Gold;
                case BlackMarketItemId.StaticBonusPackAllianceMissionStep3:
                    return StaticBonusType.Platiunum;
                case BlackMarketItemId.StaticBonusPackAllianceMissionStep4:
                    return StaticBonusType.Greatest;
            }
            return null;
        }

        public static TeleportType? GetTeleportType(SectorTeleportData data)
        {
            // Null data gives null. Otherwise the Random flag chooses probabilistic over personal
            // teleport.
            if (data == null)
            {
                return null;
            }
            return data.Random ? TeleportType.Probabilistic : TeleportType.Personal;
        }
    }
}
