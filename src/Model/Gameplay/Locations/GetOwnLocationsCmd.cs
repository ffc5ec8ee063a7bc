/*
 * Loads full data for a set of owned locations by grouping their ids by server segment and running
 * one segment request per group. Each success adds its locations to a shared list under a lock,
 * each error records the first fault, and each finish decrements a counter. The finish that brings
 * the counter to zero writes everything collected into the user model and reports overall success
 * or error. Execute may be called only once per instance.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Assets.Model.Network.GameServer;
using Assets.Model.Network.HttpServer;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Locations
{
    public class GetOwnLocationsCmd : WrapperCmd
    {
        private readonly List<long> _ids;

        private int _executing;
        private int _activeSegmentCommands;

        public GetOwnLocationsCmd(IEnumerable<long> ids)
            : base("GetOwnLocationsCmd")
        {
            if (ids == null)
                throw new ArgumentNullException("ids");

            // Reuses the caller's list when it already is one, so later changes the caller makes
            // to that list are seen here.
            _ids = ids as List<long> ?? new List<long>(ids);
        }

        public override void Execute()
        {
            // Atomically flips the flag from 0 to 1, so a second Execute throws instead of
            // starting another run.
            if (Interlocked.CompareExchange(ref _executing, 1, 0) != 0)
                throw new InvalidOperationException(string.Empty);

            var locations = new List<Gameplay.Locations.Location>();

            Notifier.OnStarting();

            // With no ids nothing is requested, and success is reported at once.
            if (_ids.Count == 0)
            {
                Notifier.OnOk();
                Notifier.OnFinished();
                return;
            }

            var idsBySegment = AppModel.LocationNotes.GetLocationIdsBySegment(_ids);

            var commands = new List<IHttpCmd>();
            foreach (var segmentId in idsBySegment.Keys)
            {
                var command = new GetOwnLocationsFromSegmentCmd(idsBySegment[segmentId], segmentId)
                    .SwitchNotifierToSyncMode()
                    .IfOk(cmd =>
                    {
                        var output = ((GetOwnLocationsFromSegmentCmd) cmd).Response.Dto;
                        // The lock serializes the callbacks' access to the shared location list
                        // and to FaultDto.
                        lock(locations)
                            foreach (var location in output.Locations)
                                locations.Add(location);
                    })
                    .IfError(cmd =>
                    {
                        lock(locations)
                            if (FaultDto == null)
                                FaultDto = cmd.Response.FaultDto;
                    })
                    .IfFinished(cmd => {
                        // Only the last segment to finish goes on. For example, with three
                        // segments the counter goes 3, 2, 1, 0, and the third finisher writes the
                        // results and reports.
                        if(Interlocked.Decrement(ref _activeSegmentCommands) != 0)
                            return;

                        // Locations from successful segments are stored even when another segment
                        // failed.
                        using (var ctx = AppModel.EditUser())
                            ctx.Locations.UpdateLocations(locations);

                        if(FaultDto == null)
                            Notifier.OnOk();
                        else
                            Notifier.OnError();
                        Notifier.OnFinished();
                    });
                commands.Add(command);
            }

            // The counter is set before any command starts, so a command that finishes early
            // cannot drive it to zero too soon.
            _activeSegmentCommands = commands.Count;
            foreach (var command in commands)
                command.Execute();
        }
    }
}
