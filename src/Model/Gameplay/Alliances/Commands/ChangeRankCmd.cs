/*
 * Changes an alliance member's rank and mirrors the new rank in both the member list and that
 * user's cached note.
 */
using Assets.Model.Gameplay.Alliances.Data;
using Assets.Model.Gameplay.Users.Notes;
using Assets.Model.Network.GameServer;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Alliances.Commands
{
    public class ChangeRankCmd : AllianceCmd<ChangeRankCmd.Input>
    {
        private readonly Input _input;

        public ChangeRankCmd(long userId, AllianceMemberRankId rankId)
        {
            _input = new Input { UserId = userId, RankId = rankId };

            Init("Alliance.ChangeRank", _input);
        }

        protected override void OnOkPartial()
        {
            using (UserEditContext user = AppModel.EditUser())
            {
                AllianceMember currentMember = user.Alliance.CurrentMember;
                AllianceMember allianceMember = user.Alliance.Membership.GetMember(_input.UserId);
                // Promoting someone to Leader while the current user is Leader is a handover: the
                // current user drops to Deputy in both their member entry and the user-level rank.
                // Example: the Leader promotes member 42 to Leader, leaving 42 as Leader and the
                // current user as Deputy.
                if (currentMember.RankId == AllianceMemberRankId.Leader
                    && _input.RankId == AllianceMemberRankId.Leader)
                {
                    currentMember.RankId = AllianceMemberRankId.Deputy;
                    user.Alliance.UserRankId = AllianceMemberRankId.Deputy;
                }

                UserNote userNote = AppModel.UserNotes[_input.UserId];

                userNote.AllianceRankId = _input.RankId;
                allianceMember.RankId = _input.RankId;

                // Relies on enum order: ranks whose value is at most Deputy's get CanUseAntigen
                // set to true, and other ranks leave the flag unchanged.
                if (_input.RankId <= AllianceMemberRankId.Deputy)
                    allianceMember.CanUseAntigen = true;
            }
        }

        public class Input
        {
            [Json("u")]
            public long UserId;
            [Json("r")]
            public AllianceMemberRankId RankId;
        }
    }
}
