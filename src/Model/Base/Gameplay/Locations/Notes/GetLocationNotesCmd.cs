/*
 * Requests notes for the given location ids and merges the returned notes into
 * AppModel.LocationNotes on success.
 */
using System.Collections.Generic;
using Json = Assets.Serialization;
using Assets.Model.Network.GameServer;

namespace Assets.Model.Base.Gameplay.Locations.Notes
{
	public class GetLocationNotesCmd : GameCmd<GetLocationNotesCmd.Input, List<LocationNote>>
	{
		public GetLocationNotesCmd(List<long> locationIds)
		{
			Init("GetLocationNotes", new Input
			{
				LocationIds = locationIds
			});
		}

		protected override void OnOk(List<LocationNote> result)
		{
			AppModel.LocationNotes.Update(result);
		}

		public class Input
		{
			[Json.Json("i")]
			public List<long> LocationIds;
		}
	}
}
