/*
 * Sends a server command that collects a mine's resources, addressed by the location's note id and
 * segment. On success it sets the local last collection time and raises a notification.
 */
using Assets.Model.Base.Common.Analytics;
using Assets.Model.Base.Gameplay.Locations.Notes;
using Assets.Model.Network.GameServer;
using Json = Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Locations.Mines
{
	public class CollectMineResourcesCmd : GameCmd<CollectMineResourcesCmd.Input, int>
	{
		private readonly Location _location;

		public CollectMineResourcesCmd(Location location)
		{
			_location = location;
			// The note must exist, because its id and segment are read directly.
			var note = AppModel.LocationNotes.GetMineById(location.Id);
			EventCategory = EventCategory.Locations;
			Init("CollectMineResources", new Input
			{
				LocationId = note.Id
			}).SetSegment(note.SegmentId);
		}

		protected override void OnOk(int result)
		{
			// Setting this restarts the timers derived from GetMineLastCollectionTime.
			_location.GameData.MineData.LastCollectionTime = AppModel.ServerTime.UtcNow;
			using (var c = AppModel.EditUser())
				c.Notifications.MineResourcesCollected();
		}

		public class Input
		{
			[Json.Json("i")] //id
			public long LocationId;
		}
	}
}
