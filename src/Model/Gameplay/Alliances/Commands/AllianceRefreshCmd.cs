/*
 * Sends Alliance.Refresh with no analytics category.
 */
using Assets.Model.Network.GameServer;
using Assets.Model.Network.GameServer.Dto;


namespace Assets.Model.Gameplay.Alliances.Commands
{
    public class AllianceRefreshCmd : AllianceCmd
    {
        public AllianceRefreshCmd()
        {
            EventCategory = Assets.Model.Common.Analytics.EventCategory.None;

            Init("Alliance.Refresh");
        }


        /// <summary>
        /// Empty override, so a failed refresh gets no error handling from this command.
        /// </summary>
        protected override void OnError(FaultDto faultDto) {}
    }
}
