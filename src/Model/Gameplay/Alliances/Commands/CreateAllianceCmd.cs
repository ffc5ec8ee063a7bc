/*
 * Creates a new alliance for the user after client-side checks, charging a gold price read from
 * static data when the command is built. Validate throws ClientLogicException on bad input or an
 * unmet requirement. Edit then makes the user leader, deducts the price, and runs the same note
 * update and alliance refresh that EditOnFullUserRefresh performs on its own.
 */
using Assets.Model.Common.Errors;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.Model.Gameplay.Alliances.Notes;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Static;
using Assets.Model.Network.GameServer;
using Assets.Serialization;


namespace Assets.Model.Gameplay.Alliances.Commands
{
    public class CreateAllianceCmd : UserEditCmd<CreateAllianceCmd.Input, CreateAllianceCmd.Output>
    {
        /// <summary>
        /// Fixed at construction, so the amount checked in Validate and the amount deducted in Edit
        /// are the same even if static data changes in between.
        /// </summary>
        private readonly Resources _price;

        public CreateAllianceCmd(string name, string shortName, string flag)
        {
            _price = Resources.FromGoldMoney(StaticData.Current.AllianceData.AllianceCreationGoldMoneyPrice);

            EventCategory = Assets.Model.Common.Analytics.EventCategory.Alliance;

            Init("CreateAlliance", new Input {Name = name, ShortName = shortName, Flag = flag});
        }


        protected override void Validate(UserReadContext user, Input input)
        {
            // Trimming is used only for the check, and the request still carries the untrimmed
            // name. Example: "  Wolves " trims to six characters and passes, while an all-space
            // name trims to empty and fails.
            string name = input.Name.Trim();
            if (string.IsNullOrEmpty(name) || name.Length > 20)
                throw new ClientLogicException(ErrorCode.Alliance_InvalidName, "Invalid alliance name");

            string shortName = input.ShortName.Trim();
            // After trimming, the short name must be 1 to 3 characters long.
            if (string.IsNullOrEmpty(shortName) || shortName.Length > 3)
                throw new ClientLogicException(ErrorCode.Alliance_InvalidShortName, "Invalid alliance short name");

            if (user.Experience.Level < StaticData.Current.AllianceData.MinimumOwnerLevel)
                throw new ClientLogicException(ErrorCode.Generic_InsufficientUserLevel, "Insufficient user level to create alliance");

            if (!user.Sector.HasActiveBuilding(BuildingTypeId.BuildingIdConsulate, 1))
                throw new ClientLogicException(ErrorCode.Generic_ObjectNotFound, "User should have consulate to create alliance");

            // Any existing alliance id blocks creation.
            if (user.Alliance.UserAllianceId != null)
                throw new ClientLogicException(ErrorCode.Alliance_UserAlreadyInAlliance, "User is already in alliance");

            if (!user.Resources.IsEnough(_price))
                throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enough gold money to create alliance");
        }

        protected override void Edit(UserEditContext user, Input input, Output output)
        {
            user.Alliance.UserAllianceId = output.AllianceId;
            user.Alliance.UserRankId = AllianceMemberRankId.Leader;

            user.Resources.Substract(_price);

            EditOnFullUserRefresh(user, input, output);
        }


        /// <summary>
        /// Stores the returned alliance note and then refreshes the user's alliance state. Edit
        /// calls this too, so both paths end the same way.
        /// </summary>
        protected override void EditOnFullUserRefresh(UserEditContext user, Input input, Output output)
        {
            AppModel.AllianceNotes.Update(output.AllianceNote);

            user.Alliance.RefreshAlliance();
        }


        public class Input
        {
            [Json("n")]
            public string Name;
            [Json("s")]
            public string ShortName;
            [Json("f")]
            public string Flag;
        }

        public class Output
        {
            [Json("i")]
            public long AllianceId;
            [Json("n")]
            public AllianceNote AllianceNote;
        }
    }
}
