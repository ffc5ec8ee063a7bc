using Assets.Model.Network.AuthServer;
using Assets.Model.Common.Settings;
namespace Assets.Model.Base.Gameplay.Login
{
    using Assets.Build;
    using Assets.Serialization;

    public class GetManifestCmd
        : AuthCmd<GetManifestCmd.Input, ManifestDto>
    {
        public GetManifestCmd(string knownHash)
        {
            var dtoRequest = new Input
            {
                AppId = BuildSettings.ApplicationId,
                DeviceData = AppModel.Settings.Device,
                KnownHash = knownHash
            };

            Init("GetBundlesManifest", dtoRequest);
        }

        protected override void OnOk()
        {
        }

        protected override void OnError(Assets.Model.Network.GameServer.Dto.FaultDto faultDto)
        {
        }

        public class Input
        {
            [Json("a")]
            public int AppId;

            [Json("k")]
            public string KnownHash;

            [Json("d")]
            public DeviceData DeviceData;
        }
    }
}
