#if WEB_IN_BUILD
using System;
using System.Threading.Tasks;
using Assets.Model.Common.Errors;
using Assets.Model.Common.Events;
using Assets.Model.Network.GameServer;
using Assets.Model.Network.GameServer.Utils;
using Xunit;

namespace Assets.Tests
{
    [Collection("Start")]
    public class ServerTests
    {
        private readonly StartFixture _start;

        public ServerTests(StartFixture start)
        {
            _start = start;
        }

        /// <summary>
        /// A method the server does not know (the test's own name for it).
        /// </summary>
        private sealed class UnknownCmd : GameCmd
        {
            public UnknownCmd()
            {
                Init("NoSuchMethod");
            }

            protected override void OnOk()
            {
            }
        }

        /// <summary>
        /// A command the server does not answer comes back as the fault reply, not a success: the
        /// command's error callback runs and the program raises its game-command error (the error
        /// popup's event) with the server's code and a message for the user.
        /// </summary>
        [Fact]
        public void UnknownCommandTakesTheProgramsErrorPath()
        {
            var raised = new TaskCompletionSource<GlobalEventGameCmdError>();
            var failed = new TaskCompletionSource<IGameCmd>();
            var cmd = new UnknownCmd[1];
            Action<GlobalEventGameCmdError> onError = e =>
            {
                if (e.Command == cmd[0])
                    raised.TrySetResult(e);
            };
            StaticEvent.SubscribeSync("ServerTests", onError);
            try
            {
                _start.OnMainThread(() =>
                {
                    cmd[0] = new UnknownCmd();
                    cmd[0].IfOk(c => failed.TrySetException(new Exception("ok reply")))
                        .IfError(c => failed.TrySetResult(c))
                        .Execute();
                });

                Assert.True(raised.Task.Wait(TimeSpan.FromSeconds(10)));
                Assert.True(failed.Task.Wait(TimeSpan.FromSeconds(10)));
                var fault = failed.Task.Result.Response.FaultDto;
                Assert.Equal(ErrorCode.ServerUnknown, fault.ErrorCode);
                Assert.Contains("NoSuchMethod", fault.Message);
                Assert.NotNull(raised.Task.Result.Message);
            }
            finally
            {
                StaticEvent.Unsubscribe(onError);
            }
        }
    }
}
#endif
