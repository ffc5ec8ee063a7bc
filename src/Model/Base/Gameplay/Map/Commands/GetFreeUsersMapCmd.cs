using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Users.Notes;
using Assets.Model.Network.GameServer;
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Map.Commands
{
    /// <summary>
    /// Fetches players without an alliance within a radius of a map position and stores their notes
    /// in the shared cache.
    /// </summary>
    public class GetFreeUsersMapCmd : GameCmd<GetFreeUsersMapCmd.Input, GetFreeUsersMapCmd.Output>
    {
        public GetFreeUsersMapCmd(MapPos position, int radius)
        {
            var commandName = "GetFreeUsersMap";
            var input = new Input { Position = position, Radius = radius };
            Init(commandName, input);
        }

        protected override void OnOk(Output result)
        {
            // The cache is refreshed only on success. A failed request leaves the old notes in
            // place.
            AppModel.UserNotes.Update(result.UserNotes);
        }

        public class Input
        {
            [Json("p")]
            public MapPos Position;

            [Json("r")]
            public int Radius;
        }

        public class Output
        {
            [Json("n")]
            public List<UserNote> UserNotes;
        }
    }
}
