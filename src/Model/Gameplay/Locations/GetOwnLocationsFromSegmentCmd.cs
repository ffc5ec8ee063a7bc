/*
 * Requests full data for a list of location ids from one server segment. The reply holds the
 * locations and related user notes. OnOk merges only the notes into the app's user notes; the
 * locations stay on Response for the caller, as GetOwnLocationsCmd reads them.
 */
using System.Collections.Generic;
using Assets.Model.Gameplay.Locations;
using Assets.Model.Gameplay.Users.Notes;
using Assets.Model.Network.GameServer;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Locations
{
    public class GetOwnLocationsFromSegmentCmd : GameCmd<GetOwnLocationsFromSegmentCmd.Input, GetOwnLocationsFromSegmentCmd.Output>
    {
        public GetOwnLocationsFromSegmentCmd(List<long> ids, int segmentId)
        {
            // SetSegment pins the request to the segment the ids were grouped under.
            Init("GetOwnLocations", new Input{LocationIds = ids}).SetSegment(segmentId);
        }

        protected override void OnOk(Output result)
        {
            AppModel.UserNotes.Update(result.UserNotes);
        }

        public class Input
        {
            [Json("l")]
            public List<long> LocationIds;
        }

        public class Output
        {
            [Json("l")]
            public List<Location> Locations;

            [Json("u")]
            public List<UserNote> UserNotes;
        }
    }
}
