/*
 * Sends Alliance.Rename with the alliance id and the new full and short names, routed to the
 * current user's segment taken from the user notes. Success applies no local change, and the names
 * are neither validated nor trimmed here.
 */
using Assets.Model.Network.GameServer;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Alliances.Commands
{
    public class AllianceRenameCmd : UserCmdNoResult<AllianceRenameCmd.Input>
    {
        public AllianceRenameCmd(long allianceId, string name, string shortName)
        {
            EventCategory = Assets.Model.Common.Analytics.EventCategory.Alliance;

            Init("Alliance.Rename", new Input {AllianceId = allianceId, NewName = name, NewShortName = shortName}).SetSegment(AppModel.UserNotes[AppModel.UserId].SegmentId);
        }


        protected override void OnOkPartial()
        {
        }


        public class Input
        {
            [Json("i")]
            public long AllianceId;
            [Json("n")]
            public string NewName;
            [Json("s")]
            public string NewShortName;
        }
    }
}
