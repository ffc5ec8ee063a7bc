using Assets.Model.Network.GameServer;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Alliances.Commands {
    /// <summary>
    /// Tells the server that the user has seen the result of a completed alliance mission; on
    /// success the user's record of it is dropped, so the result is not reported again.
    /// </summary>
    public class SetUserAllianceMissionStateCmd : AllianceCmd<SetUserAllianceMissionStateCmd.Input> {
        private readonly Input _input;

        public SetUserAllianceMissionStateCmd(long allianceId, long missionId) {
            _input = new Input { AllianceId = allianceId, MissionId = missionId };
            Init("Alliance.SetUserMissionState", _input);
        }

        protected override void OnOkPartial() {
            using (var user = AppModel.EditUser()) {
                user.Alliance.Missions.RemoveUserAllianceMission(_input.AllianceId, _input.MissionId);
            }
        }

        public class Input {
            // Keys chosen in the style of the sibling keys; no copy shows them.
            [Json("a")] public long AllianceId;
            [Json("i")] public long MissionId;
        }
    }
}
