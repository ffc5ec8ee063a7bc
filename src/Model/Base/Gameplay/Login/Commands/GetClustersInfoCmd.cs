/*
 * Runs a private RequestCmd that posts the app id and the device locale, and reports its outcome
 * through the wrapper's own Notifier. On success the received cluster list goes to
 * AppModel.Auth.UpdateClusters; on error the inner response's fault is copied to FaultDto. Either
 * way OnFinished is signalled last.
 */
using System.Collections.Generic;
using Assets.Build;
using Assets.Model.Common.Settings;
using Assets.Model.Network.AuthServer;
using Assets.Model.Network.GameServer;
using Assets.Model.Network.GameServer.Dto;
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Login.Commands
{
    /// <summary>
    /// Asks the auth server for its clusters and keeps them in AppModel.Auth. A fault is left to
    /// the caller (FaultDto), with no error popup of its own.
    /// </summary>
    public class GetClustersInfoCmd : WrapperCmd
    {
        public GetClustersInfoCmd() : base("GetClustersInfo")
        {
        }

        public override void Execute()
        {
            // OnStarting is signalled before the request is built, so listeners see the start
            // ahead of any outcome.
            Notifier.OnStarting();
            var cmd = new RequestCmd();
            cmd.IfOk(c =>
                {
                    AppModel.Auth.UpdateClusters(cmd.Response.Dto.Clusters);
                    Notifier.OnOk();
                    Notifier.OnFinished();
                })
                .IfError(c =>
                {
                    // Copied before OnError so listeners reacting to the error can already read
                    // the fault.
                    FaultDto = c.Response.FaultDto;
                    Notifier.OnError();
                    Notifier.OnFinished();
                })
                .Execute();
        }

        public class Input
        {
            [Json("g")] public int AppId;
            [Json("l")] public string Locale;
        }

        public class Output
        {
            [Json("gc")] public List<GameCluster> Clusters;
        }

        private class RequestCmd : AuthCmd<Input, Output>
        {
            public RequestCmd()
            {
                Init("GetClustersInfo", new Input
                {
                    AppId = BuildSettings.ApplicationId,
                    Locale = AppModel.Settings.Device.DeviceLocale
                });
            }

            /// <summary>
            /// Left empty: all handling happens in the wrapper's IfOk and IfError callbacks.
            /// </summary>
            protected override void OnOk()
            {
            }

            protected override void OnError(FaultDto faultDto)
            {
            }
        }
    }
}
