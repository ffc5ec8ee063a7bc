/*
 * Tops up the alliance city's cash to the price of the next city level and charges the user
 * crystals for the shortfall only. The base class takes the charge, settles it against the reply
 * and gives it back on undo.
 */
using Assets.Model.Common.Errors;
using Assets.Model.Base.Gameplay.Alliances.Cities.Data;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Network.GameServer;
using Assets.Serialization;
using Assets.Model.Gameplay;

using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Static;
namespace Assets.Model.Base.Gameplay.Alliances.Cities.Commands
{
    public class BuyCashCmd : BuyAllianceResourcesBaseCmd<BuyCashCmd.Input>
    {
        public BuyCashCmd(bool upgradeCity)
        {
            Init("BuyCash", new Input
            {
                UpgradeCity = upgradeCity
            });
        }

        protected override void Validate(UserReadContext user, Input input)
        {
            // Member rights and trial status are checked only when the purchase is meant to lead
            // into a city upgrade.
            ValidateAllianceCity(user, input.UpgradeCity);
            double cash = user.Alliance.City.Resources.Cash;
            int level = user.Alliance.City.Level;
            int newLevel = level + 1;

            // Asks for the level after the current one. A null result means no such level exists,
            // so the city is treated as already at its top level.
            AllianceCityLevelInfo levelInfo = StaticData.Current.AllianceCityData.GetCityLevelInfo(newLevel);
            if (levelInfo == null)
                throw new ClientLogicException(ErrorCode.AllianceCity_CityIsAlreadyOnMaxlevel, "City is already on max level");

            double priceCash = levelInfo.UpgradePriceCash;

            // No purchase is allowed once the city already holds enough cash, which also rules out
            // a zero or negative cost.
            if (cash >= priceCash)
                throw new ClientLogicException(ErrorCode.AllianceCity_CannotBuyCash, "No need to buy more cash");

            // Only the shortfall is charged. For example, if the next level costs 1000 cash, the
            // city holds 700 and the rate is 2, then 300 × 2 = 600 crystals become the Price.
            double diff = priceCash - cash;
            double priceCrystals = diff * StaticData.Current.AllianceCityData.AllianceCashPriceCrystals;
            Price = Resources.FromGoldMoney(priceCrystals);

            if (!user.Resources.IsEnough(Price))
                throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enough resources");
        }

        public class Input
        {
            [JsonAttribute("u")]
            public bool UpgradeCity;
        }
    }
}
