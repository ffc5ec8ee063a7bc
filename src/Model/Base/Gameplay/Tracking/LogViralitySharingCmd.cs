/*
 * Reports a sharing event to the server as the "LogAppLinkSent" command, mapping the device OS to
 * a platform id and packing form, quest, share action and app name into the request; a successful
 * reply does nothing locally.
 */
using Assets.Model.Base.Common.Settings;
using Assets.Model.Network.GameServer;
using Assets.Serialization;
using Assets.Model.Gameplay;
using Assets.Model.Common.Settings;

namespace Assets.Model.Base.Gameplay.Tracking
{
    public class LogViralitySharingCmd : GameCmdNoResult<LogViralitySharingCmd.Input>
    {
        public LogViralitySharingCmd(int formType, bool buttonClicked, string appName = null, long? questId = null)
        {
            // iOS and Android map to their own platform ids; any other device type is sent as
            // Unknown.
            PlatformId platformId;
            if (AppModel.Settings.Device.DeviceType == DeviceOSId.iOs)
                platformId = PlatformId.iOS;
            else if(AppModel.Settings.Device.DeviceType == DeviceOSId.Android)
                platformId = PlatformId.Android;
            else platformId = PlatformId.Unknown;

            var dto = new Input { FormType = formType, QuestId = questId, PlatformId = platformId};
            // ShareAction is inverted from the flag: a clicked button sends 0, otherwise 1.
            dto.ShareAction = buttonClicked ? 0 : 1;
            dto.ApplicationName = appName;

            Init("LogAppLinkSent", dto);
        }

        protected override void OnOk()
        {
        }

        public class Input
        {
            [JsonAttribute("p")]
            public PlatformId PlatformId;

            [JsonAttribute("f")]
            public int FormType;

            /// <summary>
            /// Nullable so a share with no quest leaves it null, which is the constructor's
            /// default.
            /// </summary>
            [JsonAttribute("qi")]
            public long? QuestId;

            [JsonAttribute("a")]
            public int ShareAction;

            [JsonAttribute("an")]
            public string ApplicationName;
        }
    }
}
