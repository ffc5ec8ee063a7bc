/*
 * Sorts a message into a display group from its header and body: 1 is Reports, 2 is Deliveries, 3
 * is Collaboration, 4 is Miscellaneous and 0 is anything unmatched. The checks run in a fixed
 * order and the first match wins. So a reference to another user in the header outranks the
 * message type for everything but battle results, and battle results are judged by who fought
 * whom.
 */
using Assets.Model.Gameplay.Messages.Data;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Gameplay.Users.Data;

namespace Assets.Model.Base.Gameplay.Messages
{
    public class ElvesUnityMessageTraits : IMessageTraits
    {
        public ElvesUnityMessageTraits()
        {
        }

        /// <summary>
        /// Set message group.
        ///  Reports:         1
        ///  Deliveries:      2
        ///  Collaboration:   3
        ///  Miscellaneous:   4
        /// </summary>
        public int GetGroupId(Message message)
        {
            // All four values are read up front. A reference to another user overrides the type,
            // so a ResourcesArrived message with RefUserId set returns 3, not 2.
            long? refUserId = message.Header.RefUserId;
            MessageTypeId messageTypeId = message.Body.TypeId;
            long? userIdFrom = message.Body.UserIdFrom;
            long? userIdTo = message.Body.UserIdTo;
            // Any message tied to another user through the header, except a battle result, goes to
            // Collaboration before its type is looked at.
            if (refUserId != null && messageTypeId != MessageTypeId.BattleResult)
                return 3;
            // Troop movements reach this check only without a referenced user, and then they count
            // as Reports.
            if (messageTypeId == MessageTypeId.ReinforcmentArrived || messageTypeId == MessageTypeId.TroopsSentBack)
                return 1;
            if (messageTypeId == MessageTypeId.BattleResult)
            {
                // With no referenced user, any battle lands in Reports, even one the current user
                // did not fight.
                BattleResult battleResult = message.Body.BattleResult;
                // The user's own battles land in Reports, also when the header references another
                // user.
                if (battleResult.AttackerUserId == AppModel.UserId ||
                    battleResult.DefenderUserId == AppModel.UserId ||
                    message.Header.RefUserId == null)
                    return 1;
                // Battles between two other players count as Collaboration.
                if (userIdFrom != AppModel.UserId &&
                    userIdTo != AppModel.UserId)
                    return 3;
            }
            // Battle results never match here, so only resource deliveries reach this group.
            if (messageTypeId == MessageTypeId.ResourcesArrived || messageTypeId == MessageTypeId.DynamicMineResourcesArrived)
                return 2;
            // These research, teleportation, dynamic mine and alliance city notices are
            // Miscellaneous only when the header names no other user.
            if (messageTypeId == MessageTypeId.DrawingPartArrived
                || messageTypeId == MessageTypeId.DrawingPartResearched
                || messageTypeId == MessageTypeId.TechnologyResearched
                || messageTypeId == MessageTypeId.RaidLocationAdded
                || messageTypeId == MessageTypeId.TeleportationSucceeded
                || messageTypeId == MessageTypeId.TeleportationFailed
                || messageTypeId == MessageTypeId.TeleportationTargetHasMoved
                || messageTypeId == MessageTypeId.TeleportationTargetIsInactive
                || messageTypeId == MessageTypeId.DynamicMineTargetMineCantBeAttacked
                || messageTypeId == MessageTypeId.AllianceCityUnitsMoveBack
                || messageTypeId == MessageTypeId.AllianceCityDeleted)
                return 4;
            // Clan and alliance notices are Collaboration even with no referenced user in the
            // header.
            if (messageTypeId == MessageTypeId.ClanInvited
                || messageTypeId == MessageTypeId.ClanAccepted
                || messageTypeId == MessageTypeId.ClanDeclined
                || messageTypeId == MessageTypeId.ClanCancelled
                || messageTypeId == MessageTypeId.AllianceInvited
                || messageTypeId == MessageTypeId.AllianceRequestAccepted
                || messageTypeId == MessageTypeId.AllianceRequestDeclined
                || messageTypeId == MessageTypeId.AllianceRemoved
                || messageTypeId == MessageTypeId.AllianceRankChanged
                || messageTypeId == MessageTypeId.AllianceMemberAdded
                || messageTypeId == MessageTypeId.AllianceMemberDeleted
                || messageTypeId == MessageTypeId.AllianceMemberRankChanged
                || messageTypeId == MessageTypeId.AllianceDiplomaticStateOffered
                || messageTypeId == MessageTypeId.AllianceDiplomaticStateChanged
                || messageTypeId == MessageTypeId.AllianceDiplomaticStateCancelled
                || messageTypeId == MessageTypeId.AllianceDiplomaticStateTermination
                || messageTypeId == MessageTypeId.AllianceDiplomaticStateTerminationCancelled
                || messageTypeId == MessageTypeId.AllianceDiplomaticStateTerminationConfirmed
                || messageTypeId == MessageTypeId.AllianceDiplomaticStateTerminated
                || messageTypeId == MessageTypeId.AllianceAchievementCompleted)
                return 3;
            // Unlisted types return 0. So does a battle that references another user and that the
            // current user did not fight, when that user is still its sender or recipient.
            return 0;
        }
    }
}
