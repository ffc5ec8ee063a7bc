using Assets.Model.Base.Common.Analytics.Data;
using Assets.Model.Network.GameServer;

namespace Assets.Model.Base.Common.Analytics.Commands
{
    public class TrackGuideButtonClickCmd : GameCmdNoResult<GuideButtonType>
    {
        public TrackGuideButtonClickCmd(GuideButtonType type)
        {
            Init("TrackGuideButtonClick", type);
        }

        protected override void OnOk()
        {
        }
    }
}
