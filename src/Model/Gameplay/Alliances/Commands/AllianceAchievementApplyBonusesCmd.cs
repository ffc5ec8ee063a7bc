/*
 * Sends the same ApplyBonus command name with a general achievement type, adding no validation or
 * result handling of its own.
 */
using Assets.Model.Common.Analytics;
using Assets.Model.Gameplay.Achievements;
using Assets.Model.Network.GameServer;

namespace Assets.Model.Gameplay.Alliances.Commands
{
    public class AllianceAchievementApplyBonusesCmd : UserCmdNoResult<AchievementTypeId>
    {
        public AllianceAchievementApplyBonusesCmd(AchievementTypeId typeId)
        {
            EventCategory = EventCategory.Alliance;
            Init("AllianceAchievement.ApplyBonus", typeId);
        }
    }
}
