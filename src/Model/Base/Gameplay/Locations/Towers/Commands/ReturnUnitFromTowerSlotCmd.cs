using Assets.Model.Common.Analytics;
using Assets.Model.Gameplay.Units.Payloads;
using Assets.Model.Network.GameServer;
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Locations.Towers.Commands
{
    /// <summary>
    /// Asks the server to send the units standing in one defender slot of a tower back home: all
    /// of them, or only the given troops. Nothing changes locally on success; the units come back
    /// with the next refresh of the user.
    /// </summary>
    public class ReturnUnitFromTowerSlotCmd : GameCmdNoResult<ReturnUnitFromTowerSlotCmd.Input>
    {
        public class Input
        {
            [Json("t")] public long TowerId;
            [Json("s")] public int SlotId;
            [Json("p")] public TroopsPayload Troops;
            [Json("a")] public bool ReturnAll;
        }

        public ReturnUnitFromTowerSlotCmd(long towerId, int slotId, TroopsPayload troops = null, bool returnAll = true)
        {
            EventCategory = EventCategory.Units;
            // Needs the tower's note for the segment; a missing note throws.
            var segmentId = AppModel.LocationNotes[towerId].SegmentId;
            Init("ReturnUnitFromTowerSlot", new Input
            {
                TowerId = towerId,
                SlotId = slotId,
                Troops = troops,
                ReturnAll = returnAll,
            }).SetSegment(segmentId);
        }

        protected override void OnOk()
        {
        }
    }
}
