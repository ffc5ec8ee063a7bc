/*
 * Asks the server to mutate troops at a tower, routing the request to the tower note's segment,
 * and applies the answer in OnOk. The tower loses the antigen the server reports, the mutation
 * record is appended to its history, and any matching in-sector unit receives ChangedTroops.
 */
using System.Collections.Generic;
using Assets.Model.Gameplay.Locations.Notes;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Gameplay.Units;
using Assets.Model.Network.GameServer;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Locations.Towers.Commands
{
	public class MutateTroopsCmd : GameCmd<MutateTroopsCmd.Input, MutateTroopsCmd.Output>
	{
		public class Input
		{
			[Json("l")] public long TowerId;
			[Json("t")] public Troops.Troops Troops;
		}

		public class Output
		{
			[Json("a")] public double AntigenUsed;
			[Json("t")] public Troops.Troops ChangedTroops;
			[Json("m")] public AntigenMutation Mutation;
		}

		private readonly long _towerId;

		public MutateTroopsCmd(long towerId, Troops.Troops troops)
		{
			_towerId = towerId;
			// The tower's note supplies the segment id, so it must be in AppModel.LocationNotes
			// when the command is built.
			var note = AppModel.LocationNotes[towerId];

			EventCategory = Assets.Model.Common.Analytics.EventCategory.Locations;

			Init("MutateTroops", new Input
			{
				TowerId = towerId,
				Troops = troops,
			}).SetSegment(note.SegmentId);
		}

		protected override void OnOk(Output result)
		{
			using (var user = AppModel.EditUser())
			{
				var location = user.Locations[_towerId];
				var towerModel = location.GameData.TowerData;

				// Both the antigen used and the mutation record come from the server result. The
				// history list is created if it is still null.
				towerModel.Antigen -= result.AntigenUsed;
				(towerModel.AntigenMutationHistory ?? (towerModel.AntigenMutationHistory = new List<AntigenMutation>()))
					.Add(result.Mutation);

				// Both lookups pass the negated location id, the first through user.Units and the
				// second through user.Locations. Each unit found gets the same ChangedTroops.
				var unit = user.Units.FindInSectorUnit(user.Id, -location.Id);
				if (unit != null)
					unit.TroopsPayload.Troops = result.ChangedTroops;

				unit = user.Locations.FindInSectorUnit(location, AppModel.UserId, -location.Id);
				if (unit != null)
					unit.TroopsPayload.Troops = result.ChangedTroops;

				user.Notifications.TroopsMutated();
			}
		}
	}
}
