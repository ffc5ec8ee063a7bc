/*
 * Message identity and read state; any RefUserId files the message under the diplomatic adviser.
 */
using Assets.Serialization;

namespace Assets.Model.Gameplay.Messages.Data
{
    public class MessageHeader
    {
        [Json("i")]
        public long Id;

        [Json("v")]
        public long Revision;

        [Json("u")]
        public long? RefUserId;

        [Json("r")]
        public bool IsRead;
    }
}
