/*
 * Sends a parameterless Alliance.JoinRandomAcademy request, tagged for alliance analytics, with no
 * local handling of the result.
 */
using Assets.Model.Network.GameServer;

namespace Assets.Model.Gameplay.Alliances.Commands
{
    public class AllianceJoinRandomAcademyCmd : UserCmd
    {
        public AllianceJoinRandomAcademyCmd()
        {
            EventCategory = Assets.Model.Common.Analytics.EventCategory.Alliance;

            Init("Alliance.JoinRandomAcademy");
        }
    }
}
