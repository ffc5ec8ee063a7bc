/*
 * Claims the bonus of one alliance achievement after checking locally that the user may take it.
 */
using System.Linq;
using Assets.Model.Common.Analytics;
using Assets.Model.Common.Errors;
using Assets.Model.Gameplay.Achievements;
using Assets.Model.Network.GameServer;

namespace Assets.Model.Gameplay.Alliances.Commands
{
    public class AllianceAchievementApplyBonusCmd : UserEditCmd<AllianceAchievementTypeId, Void>
    {
        public AllianceAchievementApplyBonusCmd(AllianceAchievementTypeId typeId)
        {
            EventCategory = EventCategory.Alliance;
            Init("AllianceAchievement.ApplyBonus", typeId);
        }

        /// <summary>
        /// When the user has an achievement list, the achievement of that type must exist, the user
        /// must be in an alliance, and it must have been completed in the alliance now loaded. With
        /// no list, those checks are skipped. A trial member is refused in either case. Id is read
        /// only after the first two tests pass.
        /// </summary>
        protected override void Validate(UserReadContext user, AllianceAchievementTypeId input)
        {
            if (user.Stats.AllianceAchievements != null)
            {
                var alAchievement = user.Stats.AllianceAchievements.FirstOrDefault(a => a.TypeId == input);
                if (alAchievement == null || !user.Alliance.UserInAlliance || alAchievement.CompletedAllianceId != user.Alliance.Id)
                    throw new ClientLogicException(ErrorCode.Alliance_CannotTakeAchievementBonus, "Cannot get bonus");
            }
            if (user.Alliance.UserIsTrial)
                throw new ClientLogicException(ErrorCode.Alliance_UserShouldPassTrialPeriod, "User should be in alliance for more then X days");
        }
    }
}
