/*
 * Holds an alliance's membership. This covers the members and their limit, the joining rules,
 * mobilizer counters and history, the language, pending requests and invitations, the ranks
 * allowed to see troop stats, and the removed members. Update overwrites every field from a newer
 * copy, and CalcHash returns 0.
 */
using System;
using System.Collections.Generic;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Alliances.Data {
    public class AllianceMembershipData : IUpdatable<AllianceMembershipData> {
        [Json("m")] public List<AllianceMember> Members;
        [Json("l")] public int MembersLimit;
        [Json("n")] public bool NewMembersEnabled;
        /// <summary>
        /// This value is nullable, so a missing required level stays distinct from any number.
        /// </summary>
        [Json("r")] public int? RequiredMemberLevel;
        [Json("mc")] public int MobilizersCount;
        [Json("mm")] public int MembersAddedByMobilizersCnt;
        [Json("mh")] public List<MobilizerHistory> MobilizersHistory;
        [Json("a")] public AllianceLanguage Language;
        [Json("j")] public int AllianceMembersLevel;
        [Json("c")] public List<AllianceRequest> RequestsReceived;
        [Json("i")] public List<AllianceInvitation> InvitationsSent;
        [Json("s")] public List<AllianceMemberRankId> AllowedToSeeTroopsStats;
        /// <summary>
        /// Keyed by a long id, with a DateTime value for each entry.
        /// </summary>
        [Json("d")] public Dictionary<long, DateTime> RemovedMembers;
        [Json("u")] public DateTime? LastTimeMembersUpdated;

        /// <summary>
        /// Lists and the dictionary are taken by reference, so this instance and other share them
        /// afterwards. A null in other becomes null here.
        /// </summary>
        public void Update(UserEditContext user, AllianceMembershipData other) {
            Members = other.Members;
            MembersLimit = other.MembersLimit;
            NewMembersEnabled = other.NewMembersEnabled;
            RequiredMemberLevel = other.RequiredMemberLevel;
            MobilizersCount = other.MobilizersCount;
            MembersAddedByMobilizersCnt = other.MembersAddedByMobilizersCnt;
            MobilizersHistory = other.MobilizersHistory;
            Language = other.Language;
            AllianceMembersLevel = other.AllianceMembersLevel;
            RequestsReceived = other.RequestsReceived;
            InvitationsSent = other.InvitationsSent;
            AllowedToSeeTroopsStats = other.AllowedToSeeTroopsStats;
            RemovedMembers = other.RemovedMembers;
            LastTimeMembersUpdated = other.LastTimeMembersUpdated;
        }

        /// <summary>
        /// Returns 0 whatever the field values are.
        /// </summary>
        public int CalcHash() {
            return 0;
        }
    }
}
