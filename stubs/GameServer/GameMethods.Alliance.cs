// A stand-in for the game's server: a leader's extension and invitation, the academy and the alliance achievements' bonus.
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Common.Errors;
using Assets.Model.Gameplay.Achievements;
using Assets.Model.Gameplay.Alliances.Commands;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Void = Assets.Model.Network.GameServer.Void;

namespace GameServerStub
{
    /// <summary>
    /// The alliance's own commands beside the social part's (GameMethods.Social.cs), on the same
    /// alliances: the other users are notes only, so an invitation is kept on the alliance (and on
    /// the invited user only when it is one of the stand-in's accounts).
    /// </summary>
    public sealed partial class GameMethods
    {
        partial void RegisterAlliance()
        {
            // The client pays the price itself and leaves its limit as it is: the alliance's moved
            // revision brings the new limit with its next alliance request.
            UserCommand<AllianceExtendCmd.Input, Void>("Alliance.Extend", (user, input) =>
            {
                var alliance = FindAlliance(input.AllianceId);
                if (user.AllianceData.AllianceId != alliance.Id)
                    throw new ServerFault(ErrorCode.Alliance_UserIsNotAllianceMember, "User is not a member of alliance " + alliance.Id);
                RequireRank(alliance, AllianceMemberRankId.Leader);
                var extension = _data.Static.AllianceData.AllianceExtensions.FirstOrDefault(e => e.Id == input.ExtensionId);
                if (extension == null)
                    throw new ServerFault(ErrorCode.Alliance_ExtensionNotFound, "No extension " + input.ExtensionId);
                // A client that does not know its new limit yet offers the same room again.
                if (alliance.Data.MembershipData.MembersLimit >= extension.MembersLimit)
                    throw new ServerFault(ErrorCode.Alliance_AllianceIsGreaterOrEqualsToExtension, "The alliance already has " + extension.MembersLimit + " places");
                Pay(user, extension.Price);
                alliance.Data.MembershipData.MembersLimit = extension.MembersLimit;
                alliance.Note.MembersLimit = extension.MembersLimit;
                alliance.Note.Revision = ++alliance.Data.Revision;
                return null;
            });
            AllianceCommand<long, AllianceInviteUserCmd.Output>("Alliance.InviteUser", (alliance, userId) =>
            {
                RequireRank(alliance, AllianceMemberRankId.Deputy);
                if (!AllUserNotes().Any(n => n.Id == userId))
                    throw new ServerFault(ErrorCode.Generic_ObjectNotFound, "No user " + userId);
                var sent = alliance.Data.MembershipData.InvitationsSent ?? (alliance.Data.MembershipData.InvitationsSent = new List<AllianceInvitation>());
                if (sent.Any(i => i.UserId == userId))
                    throw new ServerFault(ErrorCode.Alliance_UserAlreadyInvited, "User " + userId + " is already invited");
                var invitation = new AllianceInvitation { UserId = userId, InviterUserId = _user.Id, Date = DateTime.UtcNow };
                sent.Add(invitation);
                var invited = AccountUsers().FirstOrDefault(u => u.Id == userId);
                if (invited != null)
                    invited.GameData.AllianceData.Invitations.Add(new UserAllianceInvitation { AllianceId = alliance.Id, InviterUserId = _user.Id, Date = invitation.Date });
                return new AllianceInviteUserCmd.Output { Invitation = invitation };
            });
            // The client changes nothing: the moved revision brings the membership with the user's
            // next reply.
            GameCommand<AllianceJoinAcademyCmd.Input, Void>("Alliance.JoinAcademy", input =>
            {
                var user = _user.GameData;
                if (user.AllianceData.AllianceId != null)
                    throw new ServerFault(ErrorCode.Alliance_UserAlreadyInAlliance, "User is already in alliance");
                var alliance = FindAlliance(input.AllianceId);
                var academy = alliance.Data.AcademyData;
                if (academy == null || academy.CurrentCapacity <= 0)
                    throw new ServerFault(ErrorCode.Alliance_AcademyLimitReached, "The academy is full");
                academy.CurrentCapacity--;
                alliance.Note.AcademyData = academy;
                Join(user, alliance, AllianceMemberRankId.Trainee);
                _revision++;
                return null;
            });
            // The user's entry takes the bonuses of the levels not yet applied; the client sees the
            // entry in the whole user.
            UserCommand<AllianceAchievementTypeId, Void>("AllianceAchievement.ApplyBonus", (user, typeId) =>
            {
                var entry = (user.StatsData.AllianceAchievements ?? new List<AllianceAchievementForUser>()).FirstOrDefault(a => a.TypeId == typeId);
                var type = _data.Static.AllianceData.GetAchievementType(typeId);
                if (entry == null || type == null || !entry.BonusNotApplied || entry.CompletedAllianceId != user.AllianceData.AllianceId)
                    throw new ServerFault(ErrorCode.Alliance_CannotTakeAchievementBonus, "Cannot take the bonus of " + typeId);
                for (int level = entry.BonusAppliedLevel + 1; level <= entry.Level; level++)
                {
                    var bonus = type.GetLevelInfo(level).BonusInfo;
                    if (bonus.BonusUserTroops != null)
                        user.TroopsData.Troops.AddTroops(bonus.BonusUserTroops);
                    GiveQuestPrize(user, null, 0, bonus.BonusUserSkillPoints, null);
                }
                entry.BonusAppliedLevel = entry.Level;
                return null;
            }, true);
        }
    }
}
