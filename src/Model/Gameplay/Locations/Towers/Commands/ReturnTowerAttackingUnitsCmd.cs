/*
 * Requests that the units attacking a tower be returned, routed to that tower note's segment. OnOk
 * is empty, so success changes no local state here. The note must be cached when the command is
 * built.
 */
using Assets.Model.Gameplay.Locations.Notes;
using Assets.Model.Network.GameServer;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Locations.Towers.Commands
{
	public class ReturnTowerAttackingUnitsCmd : GameCmdNoResult<ReturnTowerAttackingUnitsCmd.Input>
	{
		public class Input
		{
			[Json("t")] public long TowerId;
		}

		public ReturnTowerAttackingUnitsCmd(long towerId)
		{
			EventCategory = Assets.Model.Common.Analytics.EventCategory.Units;
			var segmentId = AppModel.LocationNotes[towerId].SegmentId;
			Init("ReturnTowerAttackingUnits", new Input
			{
				TowerId = towerId,
			}).SetSegment(segmentId);
		}

		protected override void OnOk()
		{
		}
	}
}
