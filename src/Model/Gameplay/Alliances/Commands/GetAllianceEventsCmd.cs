/*
 * Fetches a page of alliance events from the game server and makes sure every alliance those
 * events mention has a note in AppModel.AllianceNotes before it reports success. Execute runs the
 * inner request in sync mode. On success it gathers the ids that have no note and, if there are
 * any, runs AllianceGetNotesCmd for them. Any failure along the way goes to OnError, and success
 * goes to OnOk, so the wrapper's own notifier reports the outcome only after both requests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.Model.Gameplay.Alliances.Notes;
using Assets.Model.Network.GameServer;
using Assets.Model.Network.GameServer.Dto;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Alliances.Commands {
    public class GetAllianceEventsCmd : WrapperCmd<GetAllianceEventsCmd.Output> {
        private readonly Input _input;

        /// <summary>
        /// Position and Filter may be left null; they are stored on Input as given.
        /// </summary>
        public GetAllianceEventsCmd(AllianceEventsOrder order, int count, 
            EventsPosition position = null, EventsFilter filter = null) : base("GetAllianceEvents") {
            _input = new Input {
                Order = order,
                Count = count,
                Position = position,
                Filter = filter
            };
        }


        /// <summary>
        /// OnStarting is raised here once, and the matching OnFinished comes from OnOk or OnError
        /// at the end of whichever branch runs.
        /// </summary>
        public override void Execute() {
            Notifier.OnStarting();
            new RealGetAllianceEventsCmd(_input).SwitchNotifierToSyncMode().IfOk(cmd => {
                var dto = ((RealGetAllianceEventsCmd) cmd).Response.Dto;
                // This is a set, so an alliance named in several events, or on both sides of one
                // event, is requested only once. For example, events (1,2) and (2,3) with only
                // alliance 2 known give {1,3}.
                var allianceIdsUnknown = new HashSet<long>();
                foreach (var e in dto.Events) {
                    if (!AppModel.AllianceNotes.Contains(e.FirstAllianceId)) allianceIdsUnknown.Add(e.FirstAllianceId);
                    if (!AppModel.AllianceNotes.Contains(e.SecondAllianceId)) allianceIdsUnknown.Add(e.SecondAllianceId);
                }
                // With nothing to fetch, success is reported at once and no second request is
                // made.
                if (allianceIdsUnknown.Count > 0) {
                    new AllianceGetNotesCmd(allianceIdsUnknown.ToList()).SwitchNotifierToSyncMode().IfOk(c => OnOk()).IfError(c => OnError(c.Response.FaultDto)).Execute();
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



        /// <summary>
        /// Performs the actual server call. Its OnOk leaves local state untouched, and Execute
        /// reads Response.Dto directly.
        /// </summary>
        private class RealGetAllianceEventsCmd : GameCmd<Input, Output> {
            public RealGetAllianceEventsCmd(Input input) {
                Init("GetAllianceEvents", input);
            }

            protected override void OnOk(Output result) {

            }
        }

        public class Input {
            [Json("o")] public AllianceEventsOrder Order;
            [Json("f")] public EventsFilter Filter;
            [Json("p")] public EventsPosition Position;
            [Json("c")] public int Count;
        }

        public class Output {
            [Json("e")] public List<AllianceEvent> Events;
            [Json("p")] public EventsPosition PositionForward;
            [Json("b")] public EventsPosition PositionBackward;
            [Json("m")] public bool ContainsMoreItems;
            /// <summary>
            /// This flag is nullable, so it may be absent from a response.
            /// </summary>
            [Json("n")] public bool? NotInitialized;
        }
    }
}
