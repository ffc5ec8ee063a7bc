/*
 * Holds the full mutable game state of an alliance, grouped into sub-objects, together with its
 * revision and lifecycle flags and times. Update copies a newer copy into this instance. Scalar
 * fields and most sub-objects are replaced by reference, while the membership, known-alliance,
 * permission, tower and city data go through UpdatableUtils.Update. CalcHash returns 0 whatever
 * the content.
 */
using Assets.Model.Base.Gameplay.Alliances.Cities.Data;
using System.Collections.Generic;
using AllianceMission = Assets.Model.Base.Gameplay.Alliances.Data.AllianceMission;
using System;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Alliances.Data {
    public class AllianceGameData : IUpdatable<AllianceGameData> {
        [Json("r")] public long Revision;
        [Json("d")] public bool DeletionInProgress;
        [Json("c")] public bool DeletionCannotBeCancelled;
        [Json("b")] public DateTime? CreationTime;
        [Json("e")] public DateTime? DeletionTime;
        [Json("a")] public AllianceAppearanceData AppearanceData;
        [Json("m")] public AllianceMembershipData MembershipData;
        [Json("x")] public AllianceDiplomacyData DiplomacyData;
        [Json("w")] public KnownAllianceData KnownAllianceData;
        [Json("t")] public AllianceTowerData TowerData;
        [Json("h")] public AllianceAchievementData AchievementData;
        [Json("y")] public AllianceMessageData MessageData;
        [Json("n")] public AllianceAcademyData AcademyData;
        [Json("s")] public AllianceEventData EventData;
        [Json("p")] public AlliancePermissionData PermissionData;
        [Json("l")] public DateTime? LastTimeRenamed;
        [Json("ac")] public AllianceCityData AllianceCityData;
        // Keys chosen in the style of the sibling keys; no copy shows them.
        [Json("ms")] public List<AllianceMission> Missions;
        [Json("cr")] public Dictionary<int, Assets.Model.Base.Gameplay.Chat.AllianceChatRoomData> ChatRooms;

        /// <summary>
        /// This method changes the existing instance instead of swapping it out, so code that holds
        /// this object sees the new values.
        /// </summary>
        public void Update(UserEditContext user, AllianceGameData other) {
            Revision = other.Revision;
            DeletionInProgress = other.DeletionInProgress;
            DeletionCannotBeCancelled = other.DeletionCannotBeCancelled;
            CreationTime = other.CreationTime;
            DeletionTime = other.DeletionTime;
            LastTimeRenamed = other.LastTimeRenamed;
            // These sub-objects are taken by reference from other, so this instance and other
            // share them afterwards, and a null in other becomes null here.
            AppearanceData = other.AppearanceData;
            DiplomacyData = other.DiplomacyData;
            AchievementData = other.AchievementData;
            MessageData = other.MessageData;
            AcademyData = other.AcademyData;
            EventData = other.EventData;
            Missions = other.Missions;
            ChatRooms = other.ChatRooms;
            // These five fields are passed by ref, so UpdatableUtils.Update can assign each field
            // itself rather than only change its contents.
            UpdatableUtils.Update(user, ref MembershipData, other.MembershipData);
            UpdatableUtils.Update(user, ref KnownAllianceData, other.KnownAllianceData);
            UpdatableUtils.Update(user, ref PermissionData, other.PermissionData);
            UpdatableUtils.Update(user, ref TowerData, other.TowerData);
            UpdatableUtils.Update(user, ref AllianceCityData, other.AllianceCityData);
        }

        public int CalcHash() {
            return 0;
        }
    }
}
