/*
 * Starts an upgrade of one technology in the user's alliance city. The constructor reads the city
 * id from the current user first and refuses to build the command when there is no city.
 */
using System;
using Assets.Model.Network.GameServer;
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Alliances.Cities.Commands
{
    public class UpgradeTechnologyCmd : AllianceCmd<UpgradeTechnologyCmd.Input>
    {
        public UpgradeTechnologyCmd(int technologyId)
        {
            long? allianceCityId;
            // Only the id is read, and the read context is disposed before Init runs.
            using (var user = AppModel.ReadUser())
            {
                allianceCityId = user.Alliance.City.Id;
            }
            // A null id means the user has no alliance city. The command is never initialised, and
            // an ArgumentException reaches the caller.
            if (allianceCityId == null)
                throw new ArgumentException("User ha no alliance city!");
            Init("AllianceCity.UpgradeTechnology", new Input
            {
                AllianceCityId = allianceCityId.Value,
                    TechnologyId = technologyId
            });
        }

        public class Input
        {
            [JsonAttribute("c")]
            public long AllianceCityId;
            [JsonAttribute("t")]
            public int TechnologyId;
        }
    }
}
