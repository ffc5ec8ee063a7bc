/*
 * Sends AllianceAchievement.ApplyBonus with the achievement type id as the whole payload, expects
 * no result, and files the call under the Alliance event category.
 */
using Assets.Model.Base.Common.Analytics;
using Assets.Model.Gameplay.Achievements;
using Assets.Model.Network.GameServer;

namespace Assets.Model.Base.Gameplay.Alliances.Commands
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
