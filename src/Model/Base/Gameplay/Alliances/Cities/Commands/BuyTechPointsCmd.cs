/*
 * Buys the tech points an alliance city still lacks for a technology's next level, paid in the
 * user's crystals. Validate finds the technology in the city and its static type, rejects a
 * technology that is upgrading or already at its top level, then prices the shortfall. The base
 * class then takes, settles and refunds that Price.
 */
using System;
using System.Linq;
using Assets.Model.Common.Errors;
using Assets.Model.Base.Gameplay.Alliances.Cities.Data;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Static;
using Assets.Serialization;
using Assets.Model.Network.GameServer;
using Assets.Model.Gameplay;
using DateTime = System.DateTime;

using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Static;
namespace Assets.Model.Base.Gameplay.Alliances.Cities.Commands
{
    public class BuyTechPointsCmd : BuyAllianceResourcesBaseCmd<BuyTechPointsCmd.Input>
    {
        public BuyTechPointsCmd(int typeId, bool upgradeTechnology)
        {
            Init("BuyTechPoints", new Input
            {
                TypeId = typeId,
                UpgradeTechnology = upgradeTechnology
            });
        }

        protected override void Validate(UserReadContext user, Input input)
        {
            // Member rights and trial status are checked only when the purchase is meant to go on
            // into a technology upgrade.
            ValidateAllianceCity(user, input.UpgradeTechnology);
            AllianceCityTechnology technology = user.Alliance.City.Technology[input.TypeId];
            if (technology == null)
                throw new ClientLogicException(ErrorCode.AllianceCity_TechnologyNotFound, "Technology not found!");
            
            // A set finish time means an upgrade is running, and no points can be bought while it
            // does.
            if (technology.ConstructionObjInfo.ConstructionFinishTime != null)
                throw new ClientLogicException(ErrorCode.AllianceCity_TechnologyIsUpgrading, "Cant buy tech points when technology is upgrading");

            int newLevel = technology.ConstructionObjInfo.Level + 1;
            AllianceCityTechnologyType type = StaticData.Current.AllianceCityData.TechnologyTypes.FirstOrDefault(t => t.Id == input.TypeId);
            if (type == null)
                throw new ClientLogicException(ErrorCode.AllianceCity_TechnologyNotFound, "Not found");
            
            // LevelInfos holds levels 1 to Count. For example, with 5 entries and the technology
            // at level 5, newLevel is 6, which is above 5 and is refused.
            if (newLevel > type.LevelInfos.Count)
                throw new ClientLogicException(ErrorCode.AllianceCity_TechnologyIsAlreadyOfMaxLevel, "City technology reaches top level");

            // The points needed come from the shop's price for the next level, not straight from
            // LevelInfos.
            double techPoints = user.Shop.GetAllianceTechPrice(type, newLevel).TechPoints;
            double cityTechPoints = user.Alliance.City.Resources.TechPoints;

            if (cityTechPoints >= techPoints)
                throw new ClientLogicException(ErrorCode.AllianceCity_CannotBuyTechPoints, "Unable to buy more tech points");
            
            // For example, if 400 points are needed, the city has 150 and the rate is 3, then 250
            // × 3 = 750 crystals become the Price.
            double diff = techPoints - cityTechPoints;
            double crystals = diff * StaticData.Current.AllianceCityData.AllianceTechPointsPriceCrystals;

            Price = Resources.FromGoldMoney(crystals);

            if(!user.Resources.IsEnough(Price))
                throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enough resources");
        }

        public class Input
        {
            [JsonAttribute("t")]
            public int TypeId;
            [JsonAttribute("b")]
            public bool UpgradeTechnology;
        }
    }
}
