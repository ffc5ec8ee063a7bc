/*
 * Renames the user's alliance city for a fixed price from static data, and shows the result before
 * any reply arrives. Validate checks the name and the user's rights, and saves the price and the
 * current name. PreEdit charges the price, sets the new name and raises the city's change event.
 * Edit settles the charge against the price in the reply. Undo refunds and restores the saved
 * name, so the fields Validate sets must hold until then.
 */
using Assets.Model.Common.Errors;
using Assets.Model.Base.Gameplay.Alliances.Cities.Data;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Network.GameServer;
using Assets.Serialization;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay;

using Assets.Model.Gameplay.Static;
namespace Assets.Model.Base.Gameplay.Alliances.Cities.Commands
{
    public class RenameCityCmd : UserEditCmd<RenameCityCmd.Input, RenameCityCmd.Output>
    {
        /// <summary>
        /// The price charged in PreEdit, kept so that Edit and Undo use the same amount.
        /// </summary>
        private Resources _price;
        /// <summary>
        /// The name before the rename, which Undo puts back.
        /// </summary>
        private string _prevName;

        public RenameCityCmd(string name)
        {
            Init("RenameCity", new Input
            {
                Name = name
            });
        }

        private void ValidateCityPermissions(UserReadContext user)
        {
            if (!user.Alliance.City.HasCityPermissions())
                throw new ClientLogicException(ErrorCode.AllianceCity_OperationIsNotPermitted, "Operation not permitted");
        }

        protected override void Validate(UserReadContext user, Input input)
        {
            // An empty name also gets the too-long error. For example, a name of 41 characters is
            // rejected, while one of 40 passes.
            if (string.IsNullOrEmpty(input.Name) || input.Name.Length > 40)
                throw new ClientLogicException(ErrorCode.AllianceCity_TooLongName, "Too long alliance city name");

            if (!user.Alliance.HasAlliance)
                throw new ClientLogicException(ErrorCode.Alliance_UserIsNotAllianceMember, "Not in alliance");

            if (!user.Alliance.City.HasAllianceCity)
                throw new ClientLogicException(ErrorCode.AllianceCity_AllianceHasNoCity, "No alliance city discovered");

            // Trial members are refused before any permission check runs.
            if (user.Alliance.UserIsTrial)
                throw new ClientLogicException(ErrorCode.AllianceCity_AllianceMemberIsOnTrialPeriod, "User is on trial period");

            ValidateCityPermissions(user);

            // Two checks must both pass: the user must have city rights in general, and the city
            // must have the Rename permission flag set.
            if (!user.Alliance.City.HasPermission(CityPermissions.Rename))
                throw new ClientLogicException(ErrorCode.AllianceCity_RenamingForbidden, "Alliance city renaming forbidden");

            _price = StaticData.Current.AllianceCityData.RenamePrice;
            _prevName = user.Alliance.City.Name;

            if (!user.Resources.IsEnough(_price))
                throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enough resources to buy hits");
        }

        protected override void PreEdit(UserEditContext user, Input input)
        {
            user.Resources.Substract(_price);
            user.Alliance.City.Name = input.Name;
            // Queues the city's change event so that anything showing the name picks up the new
            // one.
            user.Alliance.City.OnChanged.Enqueue();
        }

        protected override void Edit(UserEditContext user, Input input, Output output)
        {
            // Only the difference between the charged price and the reply's price goes back to the
            // user. For example, charging 50 when the reply says 40 returns 10.
            if (output.Price.NotEquals(_price))
                user.Resources.Add(_price.Substract(output.Price));
        }

        protected override void Undo(UserEditContext user, Input input)
        {
            user.Resources.Add(_price);
            user.Alliance.City.Name = _prevName;
            // The change event is raised again so that views go back to the restored name.
            user.Alliance.City.OnChanged.Enqueue();
            return;
        }

        public class Input
        {
            [JsonAttribute("n")]
            public string Name;
        }

        public class Output
        {
            [JsonAttribute("p")]
            public Resources Price;
        }
    }
}
