/*
 * Asks the server to collect a mine's resources, sending the request to the segment of the mine's
 * location note. On success it sets the local mine's last collection time to the current server
 * time and raises a mine-collected notification inside a user edit context.
 */
using Assets.Model.Common.Analytics;
using Assets.Model.Gameplay.Locations.Notes;
using Assets.Model.Network.GameServer;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Locations.Mines
{
    public class CollectMineResourcesCmd : GameCmd<CollectMineResourcesCmd.Input, int>
    {
        private readonly Location _location;

        public CollectMineResourcesCmd(Location location)
        {
            _location = location;
            // The note's id and segment are read directly, so the mine's note has to be loaded
            // before the command is built.
            var note = AppModel.LocationNotes.GetMineById(location.Id);
            EventCategory = EventCategory.Locations;
            Init("CollectMineResources", new Input
                                                     {
                                                         LocationId = note.Id
                                                     }).SetSegment(note.SegmentId);
        }

        protected override void OnOk(int result)
        {
            // Updating LastCollectionTime locally restarts the LocationWrapper mine timers, which
            // measure from this value.
            _location.GameData.MineData.LastCollectionTime = AppModel.ServerTime.UtcNow;

            using (var ctx = AppModel.EditUser())
                ctx.Notifications.MineResourcesCollected();
        }

        public class Input
        {
            [Json("i")]
            public long LocationId;
        }
    }
}
