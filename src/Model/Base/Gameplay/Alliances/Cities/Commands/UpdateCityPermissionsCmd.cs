/*
 * Describes a city-operation grant for one member, by alliance id, user id and a flag. When a
 * partial success comes back, it opens a user edit context and queues change events for the
 * alliance and for its city.
 */
using Assets.Model.Network.GameServer;
using Assets.Serialization;

using Assets.Model.Gameplay;
namespace Assets.Model.Base.Gameplay.Alliances.Cities.Commands
{
    public class UpdateCityPermissionsCmd : AllianceCmd<UpdateCityPermissionsCmd.Input>
    {
        private readonly Input _input;

        public UpdateCityPermissionsCmd()
        {
        }

        protected override void OnOkPartial()
        {
            // The using block disposes the edit context once both events are queued.
            using (UserEditContext user = AppModel.EditUser())
            {
                user.Alliance.OnChanged.Enqueue();
                user.Alliance.City.OnChanged.Enqueue();
            }
        }

        public class Input
        {
            [JsonAttribute("a")]
            public long AllianceId;
            [JsonAttribute("u")]
            public long UserId;
            [JsonAttribute("p")]
            public bool CanPerformCityOperations;
        }
    }
}
