/*
 * Pays to finish one alliance city technology's running upgrade at once. Validate finds the
 * technology by TechnologyTypeId, requires a ConstructionFinishTime and prices the boost into
 * _price. PreEdit deducts that price locally before the reply, Edit moves the charge to the amount
 * the server returned, and Undo gives the price back. Only the user's resources are edited here.
 */
using Assets.Model.Common.Errors;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Network.GameServer;
using System;
using System.Linq;
using Assets.Serialization;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay;

namespace Assets.Model.Base.Gameplay.Alliances.Cities.Commands
{
    public class BoostTechnologyUpgradeCmd : UserEditCmd<BoostTechnologyUpgradeCmd.Input, Resources>
	{
		public class Input
		{
			/// <summary>
			/// Wire key "t" carries the type id that Validate matches against each technology's
			/// TypeId.
			/// </summary>
			[Json("t")]
			public int TechnologyTypeId;
		}

        /// <summary>
        /// Set by Validate and read by PreEdit, Edit and Undo, so Validate must run first.
        /// </summary>
        private Resources _price;

        public BoostTechnologyUpgradeCmd(int technologyTypeId)
        {
            const string CMD_NAME = "BoostTechnologyUpgrade";
            Init(CMD_NAME, new Input { TechnologyTypeId = technologyTypeId });
        }

        protected override void Validate(UserReadContext user, Input input)
        {
            if (!user.Alliance.HasAlliance)
            {
                throw new ClientLogicException(ErrorCode.Alliance_UserIsNotAllianceMember, "User not in alliance member");
            }

            if (user.Alliance.UserIsTrial)
            {
                throw new ClientLogicException(ErrorCode.AllianceCity_AllianceMemberIsOnTrialPeriod, "Alliance member is on trial period");
            }

            if (!user.Alliance.City.HasAllianceCity)
            {
                throw new ClientLogicException(ErrorCode.AllianceCity_AllianceHasNoCity, "No alliance city found");
            }

            // Takes the first technology whose TypeId matches; if none matches, the command fails
            // with TechnologyNotFound.
            var technology = user.Alliance.City.Technology.Technologies.FirstOrDefault(tech => tech.TypeId == input.TechnologyTypeId);
            if (technology == null)
            {
                throw new ClientLogicException(ErrorCode.AllianceCity_TechnologyNotFound, "Technology not found!");
            }

            // A null finish time means the technology is not being built, reported as
            // Boost_ObjectNotFoundOrNotConstructing.
            var techFinishTime = technology.ConstructionObjInfo.ConstructionFinishTime;
            if (!techFinishTime.HasValue)
            {
                throw new ClientLogicException(ErrorCode.Boost_ObjectNotFoundOrNotConstructing, "Object is not upgrading");
            }

            // The price is derived from the technology itself and must fit the user's current
            // resources.
            _price = user.Shop.GetInstantAllianceTechPrice(technology);
            if (!user.Resources.IsEnough(_price))
            {
                throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enough resources");
            }
        }

        protected override void PreEdit(UserEditContext user, Input input)
        {
            user.Resources.Substract(_price);
        }

        /// <summary>
        /// Credits back the gap between the local price and the server's charge. A price of 50
        /// against an output of 50 changes nothing; 50 against 30 credits 20.
        /// </summary>
        protected override void Edit(UserEditContext user, Input input, Resources output)
        {
            if (!_price.Equals(output))
            {
                user.Resources.Add(_price.Substract(output));
            }
        }

        /// <summary>
        /// Refunds the full price deducted in PreEdit.
        /// </summary>
        protected override void Undo(UserEditContext user, Input input)
        {
            user.Resources.Add(_price);
            return;
        }

    }
}
