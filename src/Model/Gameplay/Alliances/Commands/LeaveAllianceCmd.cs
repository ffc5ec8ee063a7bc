/*
 * Sends a request to leave the given alliance and applies the result to the local user. When the
 * user is the leader, the alliance is marked as being deleted with the deletion time from the
 * server. Anyone else simply has their alliance id and rank cleared.
 */
using System;
using Assets.Model.Common.Analytics;
using Assets.Model.Network.GameServer;
using Assets.Model.Network.GameServer.Dto;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Alliances.Commands {
    public class LeaveAllianceCmd : GameCmd<long, LeaveAllianceCmd.Output> {
        public LeaveAllianceCmd(long allianceId) {
            EventCategory = EventCategory.Alliance;
            // The request segment is read from the alliance's note, so that note is looked up when
            // the command is built, before anything is sent.
            Init("LeaveAlliance", allianceId).SetSegment(AppModel.AllianceNotes[allianceId].SegmentId);
        }


        protected override void OnOk(Output result) {
            using (var user = AppModel.EditUser()) {
                // The rank is checked before anything changes, and only the leader branch enqueues
                // OnChanged.
                if (user.Alliance.UserRankId == Data.AllianceMemberRankId.Leader) {
                    user.Alliance.DeletionInProgress = true;
                    user.Alliance.DeletionTime = result.DeletionTime;
                    user.Alliance.OnChanged.Enqueue();
                } else {
                    user.Alliance.UserAllianceId = null;
                    user.Alliance.UserRankId = null;
                }
            }
        }


        public class Output {
            [Json("t")] public DateTime DeletionTime;
        }
    }

}
