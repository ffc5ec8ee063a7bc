/*
 * Read-only alliance model for the current user, combining the user's own alliance data with the
 * loaded Alliance and seven sub-wrappers. The constructor binds the user data and creates the
 * sub-wrappers, while Alliance stays null until a load. UpdateImpl passes the alliance to each
 * sub-wrapper in turn and then raises OnChanged once. Getters based on user data work at any time,
 * while those reading Alliance need it loaded. Static helpers list the user, alliance and tower
 * ids that an alliance's data refers to.
 */
using System;
using System.Linq;
using System.Reflection;
using Assets.Model.Common.Events;
using Assets.Model.Common.Logging;
using Assets.Dependencies.Logging;
using Assets.Model.Base.Gameplay.Alliances.Cities;
using Assets.Model.Gameplay.Alliances.Commands;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.Model.Base.Gameplay.Alliances;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Alliances.Notes;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Stats;
using Assets.Model.Gameplay.Users;
using Assets.Model.Network.GameServer;
using Assets.Serialization;
using JetBrains.Annotations;
using System.Collections.Generic;

namespace Assets.Model.Gameplay.Alliances
{
    public abstract class AllianceWrapperReadOnly : IAllianceWrapper
    {
        /// <summary>
        /// Static, so AllianceWrapper shares it; it is named after this class, whose static
        /// initializer runs the call.
        /// </summary>
        protected static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Raised after every rebind in UpdateImpl, and when AllianceWrapper clears the alliance.
        /// </summary>
        public readonly UserEvent OnChanged = new UserEvent("Alliance.OnChanged");
        /// <summary>
        /// Null until a load finishes, and again once the user leaves.
        /// </summary>
        protected Alliance Alliance;
        protected UserAllianceData UserAllianceData;
        protected UserStatsData StatsData;

        protected AllianceWrapperReadOnly(User user, UserWrapper wrapper)
        {
            Alliance = null;
            // Bound once, at construction; unlike Alliance, these exist before any load.
            UserAllianceData = UpdatableUtils.MustBeUpdatable<UserAllianceData>(user.GameData.AllianceData);
            StatsData = UpdatableUtils.MustBeUpdatable<UserStatsData>(user.GameData.StatsData);
            // Created as the writable types that AllianceWrapper's properties cast back to;
            // Missions gets the user data, and City gets the user and its wrapper.
            Membership = new MembershipWrapper();
            KnownAlliances = new KnownAllianceWrapper();
            Permissions = new AlliancePermissionWrapper();
            Towers = new AllianceTowerWrapper();
            City = new AllianceCityWrapper(user, wrapper);
            Missions = new AllianceMissionWrapper(UserAllianceData);
            Chat = new AllianceChatWrapper();
        }

        /// <summary>
        /// The sub-wrappers are rebound in this fixed order before a single OnChanged, so handlers
        /// see all of them on the new alliance.
        /// </summary>
        void IAllianceWrapper.UpdateImpl(Alliance alliance)
        {
            ((IAllianceWrapper)Membership).UpdateImpl(alliance);
            ((IAllianceWrapper)KnownAlliances).UpdateImpl(alliance);
            ((IAllianceWrapper)Permissions).UpdateImpl(alliance);
            ((IAllianceWrapper)Towers).UpdateImpl(alliance);
            ((IAllianceWrapper)City).UpdateImpl(alliance);
            ((IAllianceWrapper)Missions).UpdateImpl(alliance);
            ((IAllianceWrapper)Chat).UpdateImpl(alliance);
            OnChanged.Enqueue();
        }

        public AllianceAppearanceData Appearance { get { return Alliance.GameData.AppearanceData; } }
        public AllianceDiplomacyData Diplomacy { get { return Alliance.GameData.DiplomacyData; } }
        public AllianceAchievementData Achievement { get { return Alliance.GameData.AchievementData; } }
        public AllianceMessageData Message { get { return Alliance.GameData.MessageData; } }
        public AllianceAcademyData Academy { get { return Alliance.GameData.AcademyData; } }
        public AllianceEventData Event { get { return Alliance.GameData.EventData; } }

        public MembershipWrapperReadOnly Membership { get; private set; }
        public KnownAllianceWrapperReadOnly KnownAlliances { get; private set; }
        public AlliancePermissionWrapperReadOnly Permissions { get; private set; }
        public AllianceTowerWrapperReadOnly Towers { get; private set; }
        public AllianceCityWrapperReadonly City { get; private set; }
        public AllianceMissionWrapper Missions { get; private set; }
        public AllianceChatWrapper Chat { get; private set; }

        public int SegmentId { get { return Alliance.SegmentId; } }
        /// <summary>
        /// Comes from the user's own data. It can be true while Alliance is still null, in which
        /// case IsLoading is true.
        /// </summary>
        /// <summary>
        /// True once the user's alliance is loaded; the getters below that read it throw until then.
        /// </summary>
        public bool HasAlliance { get { return Alliance != null; } }

        public bool UserInAlliance { get { return UserAllianceData.AllianceId.HasValue; } }

        /// <summary>
        /// When user checks for alliance but it is not synced yet
        /// </summary>
        public bool IsLoading { get { return Alliance == null && UserAllianceData.AllianceId.HasValue; } }

        public bool UserIsTrial { get { return UserAllianceData.IsTrial; } }

        public long Id { get { return Alliance.Id; } }
        public long? UserAllianceId { get { return UserAllianceData.AllianceId; } }
        public int TowerUpdatesToday { get { return UserAllianceData.TowerUpdatesToday; } }
        public DateTime? UserJoinDate { get { return UserAllianceData.JoinDate; } }

        /// <summary>
        /// When the user's trial in the alliance ends (or ended): the join date plus the trial
        /// period. Null without a join date.
        /// </summary>
        public DateTime? UserTrialFinishExpectedDate
        {
            // AddDays keeps the time of day: with a period of 7 days, a join at 10:00 on day 3
            // gives 10:00 on day 10.
            get { return UserJoinDate.HasValue ? UserJoinDate.Value.AddDays(StaticData.AllianceTrialDaysPeriod) : (DateTime?)null; }
        }

        public AllianceMembershipData Data { get { return Alliance.GameData.MembershipData; } }
        public string Name { get { return Alliance.Name; } }
        public string ShortName { get { return Alliance.GameData.AppearanceData.ShortName; } }
        public AllianceMemberRankId? UserRankId { get { return UserAllianceData.RankId; } }
        [CanBeNull]
        public AllianceMember CurrentMember { get { return Membership.GetMember(AppModel.UserId); } }

        public long Revision { get { return Alliance.GameData.Revision; } }
        public bool DeletionInProgress { get { return Alliance.GameData.DeletionInProgress; } }

        /// <summary>
        /// The user is a member of a loaded alliance that is not being deleted.
        /// </summary>
        public bool IsActive { get { return UserInAlliance && HasAlliance && !DeletionInProgress; } }
        public DateTime? DeletionTime { get { return Alliance.GameData.DeletionTime; } }
        public DateTime? CreationTime { get { return Alliance.GameData.CreationTime; } }
        /// <summary>
        /// Both are read-only wrappers over the user's live lists, which AllianceWrapper adds to
        /// and removes from.
        /// </summary>
        public IEnumerable<UserAllianceRequest> UserAllainceRequests { get { return UserAllianceData.Requests.AsReadOnly();} }
        public IEnumerable<UserAllianceInvitation> UserAllainceInvitations { get { return UserAllianceData.Invitations.AsReadOnly();} }

        /// <summary>
        /// With the user in an alliance and listed as a member, exactly one of this and the next
        /// property is true; otherwise both are false.
        /// </summary>
        public bool IsAllianceLead { get { return UserInAlliance && CurrentMember != null && CurrentMember.RankId == AllianceMemberRankId.Leader; } }
        /// <summary>
        /// Every rank but Leader counts, including the low ranks that HasLowRang picks out.
        /// </summary>
        public bool IsSimpleAllianceMember { get { return UserInAlliance && CurrentMember != null && !(CurrentMember.RankId == AllianceMemberRankId.Leader); } }
        public int RatingLevelPosition { get { return Alliance.RatingLevelPos; } }
        public double RatingValue { get { return Alliance.RatingValue; } }

        public bool HasLowRang
        {
            get {
                // Unlike the two properties above, this ignores UserInAlliance and reads only the
                // member's rank.
                return CurrentMember != null &&
                 (CurrentMember.RankId == AllianceMemberRankId.Invited ||
                  CurrentMember.RankId == AllianceMemberRankId.Trainee ||
                  CurrentMember.RankId == AllianceMemberRankId.Recruit);
            }
        }

        public List<long> GetKnownUserIds()
        {
            // Without a loaded alliance the result is an empty list rather than an error.
            if (Alliance == null)
                return new List<long>();
            return GetKnownUserIds(Alliance.GameData);
        }

        /// <summary>
        /// Merges members, sent invitations and received requests through a set, so a user in
        /// several lists appears once. For example, members 1 and 2 plus an invitation to 2 give 1
        /// and 2, in no set order. Each list may be null, but MembershipData itself must not be.
        /// </summary>
        public static List<long> GetKnownUserIds(AllianceGameData gameData)
        {
            var set = new HashSet<long>();
            if (gameData.MembershipData.Members != null)
                foreach (var member in gameData.MembershipData.Members)
                    set.Add(member.UserId);
            if (gameData.MembershipData.InvitationsSent != null)
                foreach (var invitation in gameData.MembershipData.InvitationsSent)
                    set.Add(invitation.UserId);
            if (gameData.MembershipData.RequestsReceived != null)
                foreach (var request in gameData.MembershipData.RequestsReceived)
                    set.Add(request.UserId);
            return set.ToList();
        }

        public List<long> GetKnownAllianceIds()
        {
            if (Alliance == null)
                return new List<long>();
            return GetKnownAllianceIds(Alliance.GameData.KnownAllianceData);
        }

        public static List<long> GetKnownAllianceIds(KnownAllianceData knownData)
        {
            var set = new HashSet<long>();
            // Missing known-alliance data gives an empty list, but the two inner lists must be
            // non-null. An alliance that is both known and requesting appears once.
            if (knownData == null)
                return set.ToList();
            foreach (var ka in knownData.KnownAlliances)
                set.Add(ka.AllianceId);
            foreach (var kr in knownData.KnownAllianceRequests)
                set.Add(kr.FromAllianceId);
            return set.ToList();
        }

        public static List<long> GetKnownTowerIds(AllianceTowerData towerData)
        {
            // ToList copies the ids, so later changes to the tower data don't reach the result;
            // OccupiedTowerIds must be non-null when tower data exists.
            return towerData == null ? new List<long>() : towerData.OccupiedTowerIds.ToList();
        }
    }
}
