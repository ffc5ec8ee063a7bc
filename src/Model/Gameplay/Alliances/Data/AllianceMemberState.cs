/*
 * Serialized state of a member: a state id, the date it applies from, and a comment text.
 */
using System;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Alliances.Data {
    public class AllianceMemberState {
        [Json("d")] public DateTime Date;
        [Json("s")] public AllianceMemberStateId StateId;
        [Json("c")] public string StateComment;
    }
}
