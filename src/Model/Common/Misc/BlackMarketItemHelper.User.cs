using Assets.Model.Common.Localization;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Base.Common.Misc;

namespace Assets.Model.Common.Misc
{
    /// <summary>
    /// The black market checks that read the signed-in user.
    /// </summary>
    public static partial class BlackMarketItemHelper
    {
        /// <summary>
        /// True when the user holds at least the price in the given resource.
        /// </summary>
        public static bool CheckPrice(ResourceTypeId typeId, Resources price)
        {
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                return user.Resources.Raw.FromType(typeId) >= price.FromType(typeId);
            }
        }

        /// <summary>
        /// Additional raid locations are found around the player's sector, so the items that add
        /// them are offered only when the feature is on and the player has a place on the map.
        /// </summary>
        public static bool ValidateAditionalLocationsItemDisplay(UserReadContext user)
        {
            return AppModel.Settings.Features.AdditionalRaidLocationsEnabled && user.MapPos != null;
        }

        public static bool ValidateAdditionalRobberyItemUsage(UserReadContext user)
        {
            return ValidateAditionalLocationsItemDisplay(user);
        }

        /// <summary>
        /// Overflow is amount x count + current stock - storage limit; for example 5000 + 8000 -
        /// 10000 = 3000 lost. Only a positive overflow fills the result; other resource types leave
        /// it empty. ResourcesData must not be null.
        /// </summary>
        public static LostResourcesParams CheckStoreCapacity(UserReadContext user, BlackMarketItem item, int itemsCount, bool formatString = false)
        {
            var amount = item.ResourcesData.Resources;
            var result = new LostResourcesParams
            {
                Res = new Resources()
            };

            switch (amount.ToResourcesType())
            {
                case ResourceTypeId.Money:
                    int deltaMoney = (int)(amount.Money * itemsCount + user.Resources.Raw.Money - user.Resources.ResourcesLimit.Money);
                    if (deltaMoney > 0)
                    {
                        result.BuildingName = (string)StaticData.GetObjectType(109).Name;
                        result.Res.Money = deltaMoney;
                        string meat = formatString ? Localizer.Instance.Localize("controls-resourceItem-meatColorCode") : "{0} {1}";
                        result.Message = string.Format(meat, deltaMoney, Localizer.Instance.Localize("forms-blackMarket-resourceKit-meat"));
                    }
                    break;

                case ResourceTypeId.Titanite:
                    int deltaSteel = (int)(amount.Titanite * itemsCount + user.Resources.Raw.Titanite - user.Resources.ResourcesLimit.Titanite);
                    if (deltaSteel > 0)
                    {
                        result.BuildingName = (string)StaticData.GetObjectType(108).Name;
                        result.Res.Titanite = deltaSteel;
                        string steel = formatString ? Localizer.Instance.Localize("controls-resourceItem-steelColorCode") : "{0} {1}";
                        result.Message = string.Format(steel, deltaSteel, Localizer.Instance.Localize("forms-blackMarket-resourceKit-steel"));
                    }
                    break;

                case ResourceTypeId.Uranium:
                    int deltaGold = (int)(amount.Uranium * itemsCount + user.Resources.Raw.Uranium - user.Resources.ResourcesLimit.Uranium);
                    if (deltaGold > 0)
                    {
                        result.BuildingName = (string)StaticData.GetObjectType(108).Name;
                        result.Res.Uranium = deltaGold;
                        string uranium = formatString ? Localizer.Instance.Localize("controls-resourceItem-goldColorCode") : "{0} {1}";
                        result.Message = string.Format(uranium, deltaGold, Localizer.Instance.Localize("forms-blackMarket-resourceKit-gold"));
                    }
                    break;
            }
            return result;
        }
    }
}
