/*
 * Requests alliance proposal search items from the game server, then loads notes for any listed
 * alliance not yet in AppModel.AllianceNotes before reporting success. The public constructors
 * choose the query shape: a one-sided rating bound, an alliance id with its rating, or a count
 * alone. Input fields a constructor leaves unset keep their defaults. Execute chains the inner
 * request and an optional GetNotesCmd, and routes a failure of either one into OnError.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.Model.Gameplay.Common;
using Assets.Model.Network.GameServer;
using Assets.Model.Network.GameServer.Dto;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Alliances.Commands {
    public class GetAllianceProposalsCmd : WrapperCmd<GetAllianceProposalsCmd.Output> {
        private readonly Input _input;

        /// <summary>
        /// Sets only the command name. Called on its own, it leaves _input null.
        /// </summary>
        protected GetAllianceProposalsCmd() : base("Alliance.GetProposalSearchItems") { }

        /// <summary>
        /// Exactly one bound is set and the other stays 0. Position 500 with isMinPos true gives
        /// RatingMin 500 and RatingMax 0; with isMinPos false it gives RatingMax 500 and RatingMin
        /// 0.
        /// </summary>
        public GetAllianceProposalsCmd(long position, bool isMinPos, int count) : this() {
            _input = new Input {
                RatingMax = isMinPos ? 0 : position,
                RatingMin = isMinPos ? position : 0,
                Count = count
            };
        }

        public GetAllianceProposalsCmd(long allianceId, double allianceRating, int count) : this() {
            _input = new Input {
                AllianceId = allianceId,
                AllianceRating = allianceRating,
                Count = count
            };
        }

        public GetAllianceProposalsCmd(int count) : this() {
            _input = new Input {
                Count = count
            };
        }


        public override void Execute() {
            Notifier.OnStarting();
            new RealGetAllianceProposalsCmd(_input).SwitchNotifierToSyncMode().IfOk(cmd => {
                var dto = ((RealGetAllianceProposalsCmd) cmd).Response.Dto;
                // Ids are not deduplicated here, so an alliance that appears in two items is
                // listed twice.
                var notAccommodatedAlliances = dto.Items.Where(p => !AppModel.AllianceNotes.Contains(p.AllianceId)).Select(p => p.AllianceId).ToList();
                if (notAccommodatedAlliances.Count > 0) {
                    // The same empty list instance is passed as both the first and the third
                    // argument.
                    var users = new List<long>();
                    new GetNotesCmd(users, notAccommodatedAlliances, users, false, true, false).SwitchNotifierToSyncMode()
                        .IfOk(c => OnOk()).IfError(c => OnError(c.Response.FaultDto)).Execute();
                } else {
                    OnOk();
                }
            }).IfError(cmd => OnError(cmd.Response.FaultDto)).Execute();
        }


        private void OnOk() {
            Notifier.OnOk();
            Notifier.OnFinished();
        }

        private void OnError(FaultDto dto) {
            FaultDto = dto;
            Notifier.OnError();
            Notifier.OnFinished();
        }



        private class RealGetAllianceProposalsCmd : GameCmd<Input, Output> {
            public RealGetAllianceProposalsCmd(Input input) {
                Init("Alliance.GetProposalSearchItems", input);
            }

            protected override void OnOk(Output result) {

            }
        }

        public class Input {
            [Json("a")] public long AllianceId;
            [Json("x")] public double AllianceRating;
            [Json("l")] public long RatingMin;
            [Json("h")] public long RatingMax;
            [Json("c")] public int Count;
        }

        public class Output {
            [Json("i")] public List<AllianceEventProposalSearchItem> Items;
            [Json("l")] public long MinValue;
            [Json("h")] public long MaxValue;
            [Json("f")] public bool ContainsMoreForward;
            [Json("b")] public bool ContainsMoreBack;
        }

        /// <summary>
        /// SearchKey is carried next to the alliance id and its proposal for each result row.
        /// </summary>
        public class AllianceEventProposalSearchItem {
            [Json("i")] public long AllianceId;
            [Json("p")] public KnownAllianceProposal Proposal;
            [Json("k")] public long SearchKey;
        }
    }
}
