/*
 * Asks the server to join the academy of the alliance described by a note, routing the request to
 * that note's segment; success changes no local state.
 */
using Assets.Model.Gameplay.Alliances.Notes;
using Assets.Model.Network.GameServer;
using Assets.Serialization;


namespace Assets.Model.Gameplay.Alliances.Commands
{
    public class AllianceJoinAcademyCmd : GameCmdNoResult<AllianceJoinAcademyCmd.Input>
    {
        public AllianceJoinAcademyCmd(AllianceNote note)
        {
            EventCategory = Assets.Model.Common.Analytics.EventCategory.Alliance;

            Init("Alliance.JoinAcademy", new Input {AllianceId = note.Id}).SetSegment(note.SegmentId);
        }


        /// <summary>
        /// Empty, so no local data is updated on success.
        /// </summary>
        protected override void OnOk()
        {
        }


        public class Input
        {
            [Json("i")]
            public long AllianceId;
        }
    }
}
