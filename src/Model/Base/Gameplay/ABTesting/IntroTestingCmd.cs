/*
 * An auth command that requests welcome-screen data as GetWelcomeScreen. It sends the app id, the
 * device's two-letter language, a caller-supplied key and the current intro group. On success it
 * stores the response in settings and writes its testing group back to IntroGroup.
 */
using Assets.Build;
using Assets.Model.Base.Common.Analytics;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.Model.Network.AuthServer;
using Assets.Model.Network.GameServer;
using Assets.Model.Network.GameServer.Dto;
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.ABTesting
{
    public class IntroTestingCmd : AuthCmd<IntroTestingCmd.Input, IntroTestingData>
    {
        public IntroTestingCmd(int uniqueHash)
        {
            var inputData = new Input
            {
                AppId = BuildSettings.ApplicationId,
                Locale = AppModel.Settings.GetDeviceLocale().TwoLetterISOLanguageName,
                UniqueKey = uniqueHash,
                IntroTestingGroup = AppModel.Settings.IntroGroup
            };
            Init("GetWelcomeScreen", inputData);
        }

        protected override void OnOk()
        {
            // IntroGroup goes through the main-thread dispatcher, while WelcomeScreenData is set
            // directly. GetTestingGroup can return -1, and that value is then stored as the group.
            AppModel.MainThread.DispatchOrEnqueue("IntroTestingCmd.OnOk", () => AppModel.Settings.IntroGroup = IntroTestingData.GetTestingGroup(Response.Dto));
            AppModel.Settings.WelcomeScreenData = Response.Dto;
        }

        /// <summary>
        /// This override does nothing, so a failure leaves IntroGroup and WelcomeScreenData as they
        /// were.
        /// </summary>
        protected override void OnError(FaultDto faultDto)
        {
            
        }

        public class Input
        {
            [Json("g")]
            public int AppId;

            [Json("l")]
            public string Locale;

            [Json("u")]
            public int UniqueKey;

            [Json("t")]
            public int IntroTestingGroup;
        }
    }
}
