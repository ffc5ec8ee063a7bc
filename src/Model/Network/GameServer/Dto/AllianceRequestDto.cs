/*
 * Alliance request bodies: alliance id and known revision, plus an optional payload in the generic
 * subclass.
 */
using Assets.Serialization;

namespace Assets.Model.Network.GameServer.Dto
{
    public class AllianceRequestDto
    {
        [Json("i")]
        public long AllianceId;

        [Json("r")]
        public long KnownAllianceRevision;
    }

    public class AllianceRequestDto<T> : AllianceRequestDto
    {
        [Json("o")]
        public T Value;
    }
}
