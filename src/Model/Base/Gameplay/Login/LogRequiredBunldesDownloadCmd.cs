using Assets.Model.Network.AuthServer;
using Assets.Model.Network.GameServer;
namespace Assets.Model.Base.Gameplay.Login
{
    using Assets.Build;
    using Dependencies.Helpers;
    using Assets.Serialization;
    using Assets.Model.Network.GameServer;

    public class LogRequiredBunldesDownloadCmd 
        : AuthCmd<LogRequiredBunldesDownloadCmd.Input, Void>
    {
        public LogRequiredBunldesDownloadCmd(long? userId)
        {
            var dtoRequest = new Input
            {
                UserId = userId,
                AdvertiserId = GetAdvertiserId(),
            };

            Init("LogRequiredBunldesDownload", dtoRequest);
        }

        protected override void OnOk()
        {
        }

        protected override void OnError(Assets.Model.Network.GameServer.Dto.FaultDto faultDto)
        {
        }

        string GetAdvertiserId()
        {
            string advId = null;

            advId = DeviceManager.RequestGoogleAdvertisingId();
            if (advId != null)
            {
                advId = advId.ToUpper();
            }

            return advId;
        }

        public class Input
        {
            [Json("u")]
            public long? UserId;

            [Json("i")]
            public string AdvertiserId;
        }
    }
}
