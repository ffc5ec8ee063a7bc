/*
 * Sends an alliance message limited to members of the given ranks. On success it stores the
 * server's daily sent counts for the leader and deputies in the user's alliance message data.
 */
using System.Collections.Generic;
using Assets.Model.Common.Analytics;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.Model.Network.GameServer;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Chat
{
    public class SendAllianceMessageCmd : AllianceCmd<SendAllianceMessageCmd.Input, SendAllianceMessageCmd.Output>
    {
        public SendAllianceMessageCmd(string message, List<AllianceMemberRankId> ranks)
        {
            EventCategory = EventCategory.None;
            Init("Alliance.SendMessage", new Input{Text = message, Ranks = ranks});
        }

        public class Input
        {
            [Json("t")] public string Text;
            [Json("r")] public List<AllianceMemberRankId> Ranks;
        }

        public class Output
        {
            [Json("l")] public int LeaderDailyMessagesSent;
            [Json("d")] public int DeputiesDailyMessagesSent;
        }

        protected override void OnOkPartial(Output output)
        {
            using (var u = AppModel.EditUser())
            {
                // Created on first use, with the user's current normalized time as the sent date;
                // existing data keeps its date, and only the counts change.
                if (u.Alliance.Message == null)
                {
                    u.Alliance.Message = new AllianceMessageData
                    {
                        MessageSentDate = u.Normalization.Time
                    };
                }

                u.Alliance.Message.LeaderDailyMessagesSent = output.LeaderDailyMessagesSent;
                u.Alliance.Message.DeputiesDailyMessagesSent = output.DeputiesDailyMessagesSent;
            }
        }
    }
}
