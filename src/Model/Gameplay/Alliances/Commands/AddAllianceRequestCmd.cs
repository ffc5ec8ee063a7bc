/*
 * Asks to join an alliance, sending its id to the alliance's own segment. The reply can hold a
 * pending request, which is added to the user's requests. It can also hold a member record, in
 * which case the user is treated as joined at once and the alliance is loaded.
 */
using Assets.Model.Common.Analytics;
using Assets.Model.Network.GameServer;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.Model.Gameplay.Users;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Alliances.Commands
{
    public class AddAllianceRequestCmd : GameCmd<AddAllianceRequestCmd.Input, AddAllianceRequestCmd.Output>
    {
        private readonly long _allianceId;

        public AddAllianceRequestCmd(long allianceId)
        {
            _allianceId = allianceId;
            EventCategory = EventCategory.Alliance;
            // The alliance's note must already be loaded, since its segment is read from it here.
            Init("Alliance.AddRequest", new Input {AllianceId = allianceId})
                .SetSegment(AppModel.AllianceNotes[allianceId].SegmentId);
        }

        protected override void OnOk(Output result)
        {
            using (UserEditContext user = AppModel.EditUser())
            {
                if (result.AllianceRequest != null)
                    user.Alliance.AddUserRequest(result.AllianceRequest);
                if (result.AllianceMember != null)
                {
                    user.Alliance.UserAllianceId = _allianceId;
                    // A direct join always starts at Recruit here, whatever rank the reply's
                    // member carries.
                    user.Alliance.UserRankId = AllianceMemberRankId.Recruit;
                    // So is the join date the membership-age rules read (the reply's member holds it).
                    user.Alliance.UserJoinDate = result.AllianceMember.JoinDate;
                    // The alliance id is set first, so this refresh sees a new id and starts a
                    // load.
                    user.Alliance.RefreshAlliance();
                }
            }
        }

        public class Input
        {
            [Json("a")]
            public long AllianceId;
        }

        public class Output
        {
            [Json("r")]
            public UserAllianceRequest AllianceRequest;
            [Json("m")]
            public AllianceMember AllianceMember;

        }
    }
}
