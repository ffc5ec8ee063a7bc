using Assets.Model.Common.Localization;
using Assets.Serialization;
using TypeId = Assets.Serialization.JsonAttribute;

namespace Assets.Model.Gameplay.Messages.Data
{
    /// <summary>
    /// Server announcement. Id is the key used by IsRead and by the read-global-message ids.
    /// </summary>
    public class GlobalMessage
    {
        [Json("i")]
        public int Id;

        [Json("k")]
        public GlobalMessageType Type;

        [Json("h")]
        public LocalizedText Header;

        [Json("t")]
        public LocalizedText Text;

        [Json("p")]
        public string PathToImage;

        [Json("b")]
        public bool BigImage;

        /// <summary>
        /// Optional client action, with a type and up to one string and two integer arguments.
        /// </summary>
        [Json("a")]
        public ClientAction ActionOnRead;

        [Json("d")]
        public DiscussionAction Discussion;
    }

    public class ClientAction
    {
        [Json("t")]
        public ClientActionType Type;

        [Json("s")]
        public string ArgStr;

        [Json("i")]
        public int? ArgInt;

        [Json("z")]
        public int? ArgInt2;
    }

    /// <summary>
    /// Discussion link for an announcement, shown only when Enabled. MinUserLevel gates it by user
    /// level.
    /// </summary>
    public class DiscussionAction
    {
        [Json("e")]
        public bool Enabled;

        [Json("u")]
        public string DiscussionLink;

        [Json("l")]
        public int MinUserLevel;
    }
}
