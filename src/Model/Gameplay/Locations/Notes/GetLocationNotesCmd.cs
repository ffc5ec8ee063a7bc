/*
 * Fetches location notes for a list of ids and, on success, merges them into the app-wide location
 * notes. This request sets no segment, unlike the per-segment location commands.
 */
using System.Collections.Generic;
using Assets.Model.Network.GameServer;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Locations.Notes
{
    public class GetLocationNotesCmd : GameCmd<GetLocationNotesCmd.Input, List<LocationNote>>
    {
        public GetLocationNotesCmd(List<long> locationIds)
        {
            Init("GetLocationNotes", new Input { LocationIds = locationIds });
        }

        protected override void OnOk(List<LocationNote> result)
        {
            AppModel.LocationNotes.Update(result);
        }

        public class Input
        {
            [Json("i")]
            public List<long> LocationIds;
        }
    }
}
