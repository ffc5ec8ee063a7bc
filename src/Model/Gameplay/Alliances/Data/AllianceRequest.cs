/*
 * Serialized join entries of an alliance. An invitation names the invited user, the inviting user
 * and the date, and a request names the asking user and the date.
 */
using System;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Alliances.Data {
    public class AllianceInvitation {
        [Json("u")] public long UserId;
        [Json("i")] public long InviterUserId;
        [Json("d")] public DateTime Date;
    }


    public class AllianceRequest {
        [Json("i")] public long UserId;
        [Json("d")] public DateTime Date;
    }
}
