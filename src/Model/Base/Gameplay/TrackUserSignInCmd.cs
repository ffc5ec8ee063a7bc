/*
 * Builds and sends the "TrackUserSignIn" server command carrying URL parameters and client info,
 * with no result data; the empty OnOk means a successful reply changes no local state.
 */
using System;
using Assets.Model.Base.Common.Settings;
using Assets.Model.Base.Gameplay.Login;
using Assets.Model.Network.GameServer;
using Void = Assets.Model.Network.GameServer.Void;
using Assets.Serialization;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Login;

namespace Assets.Model.Base.Gameplay
{
    public class TrackUserSignInCmd : GameCmd<TrackUserSignInCmd.Input, Void>
    {
        public class Input
        {
            /// <summary>
            /// Each field is serialized under the short key in its JsonAttribute, such as "l" for
            /// UrlParams.
            /// </summary>
            [JsonAttribute("l")]
            public String UrlParams;

            [JsonAttribute("d")]
            public String DeviceType;

            [JsonAttribute("o")]
            public MobileLoginType LoginType;

            [JsonAttribute("c")] 
            public ClientInfo ClientInfo;
        }

        public TrackUserSignInCmd(string urlParams, string advertisingId)
        {
            var dto = new Input();
            dto.UrlParams = urlParams;
            // ClientInfo combines the device from app settings with the advertising id passed in.
            dto.ClientInfo = new ClientInfo(AppModel.Settings.Device, advertisingId);
            Init("TrackUserSignIn", dto);
        }

        protected override void OnOk(Void result)
        {
        }
    }
}
