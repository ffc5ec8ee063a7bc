/*
 * Pays to finish the alliance city's running upgrade at once. Validate checks membership, the
 * trial period, the city and a running upgrade, then prices the boost from UpgradeFinishTime into
 * _price. PreEdit deducts that price locally before the reply. Edit settles any difference with
 * the amount the server charged, then reloads the city. Undo refunds the full price. Validate must
 * run before the other steps, since they all read _price.
 */
using Assets.Model.Common.Errors;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Network.GameServer;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay;


namespace Assets.Model.Base.Gameplay.Alliances.Cities.Commands
{
	public class BoostCityUpgradeCmd : UserEditCmd<Void, Resources>
	{
        /// <summary>
        /// Set by Validate and read by PreEdit, Edit and Undo; it stays null if Validate has not
        /// run.
        /// </summary>
        private Resources _price;

        public BoostCityUpgradeCmd()
        {
            const string CMD_NAME = "BoostCityUpgrade";
            Init(CMD_NAME, null);
        }

        protected override void Validate(UserReadContext user, Void input)
        {
            if (!user.Alliance.HasAlliance)
            {
                throw new ClientLogicException(ErrorCode.Alliance_UserIsNotAllianceMember, "User not in alliance");
            }

            if (user.Alliance.UserIsTrial)
            {
                throw new ClientLogicException(ErrorCode.AllianceCity_AllianceMemberIsOnTrialPeriod, "User is on trial period");
            }

            if (!user.Alliance.City.HasAllianceCity)
            {
                throw new ClientLogicException(ErrorCode.AllianceCity_AllianceHasNoCity, "Alliance has no city");
            }

            var upgradeFinishTime = user.Alliance.City.UpgradeFinishTime;
            // A null finish time means no upgrade is running, reported as
            // Boost_ObjectNotFoundOrNotConstructing.
            if (!upgradeFinishTime.HasValue)
            {
                throw new ClientLogicException(ErrorCode.Boost_ObjectNotFoundOrNotConstructing, "City is not upgrading");
            }

            // The price is computed from the finish time alone and must fit the user's resources.
            _price = user.Shop.GetInstantAllianceCityPrice(upgradeFinishTime.Value);
            if (!user.Resources.IsEnough(_price))
            {
                throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enough resources");
            }
        }

        protected override void PreEdit(UserEditContext user, Void input)
        {
            user.Resources.Substract(_price);
        }

        /// <summary>
        /// The server's charge can differ from the local price, so the gap is credited back. For
        /// example, a price of 100 with an output of 80 credits 20, leaving a net charge of 80.
        /// </summary>
        protected override void Edit(UserEditContext user, Void input, Resources output)
        {
            if (!_price.Equals(output))
            {
                user.Resources.Add(_price.Substract(output));
            }
            EditOnFullUserRefresh(user, input, output);
        }

        /// <summary>
        /// The finished upgrade is the city's: it comes with the city asked for again, on either
        /// reply.
        /// </summary>
        protected override void EditOnFullUserRefresh(UserEditContext user, Void input, Resources output)
        {
            user.Alliance.City.LoadCity();
        }

        /// <summary>
        /// Returns the whole price taken in PreEdit.
        /// </summary>
        protected override void Undo(UserEditContext user, Void input)
        {
            user.Resources.Add(_price);

            return;
        }
    }
}
