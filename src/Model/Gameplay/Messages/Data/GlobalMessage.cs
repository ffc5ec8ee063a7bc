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

        /// <summary>
        /// When the message opens by itself at sign-in.
        /// </summary>
        // Key chosen in the style of the sibling keys; no copy shows it.
        [Json("m")]
        public ShowOnLoginMode ShowMode;
    }

    // The numbers of both enums are this build's choice; no copy holds them. A message with no
    // show mode (0) never opens by itself.
    public enum ShowOnLoginMode
    {
        Show = 1,
        ShowIfNotRead = 2,
        ShowOnFirst = 3,
        ShowOnFirstIfNotRead = 4
    }

    /// <summary>
    /// How the sign-in picks the announcement to open: by each message's own show mode, once a
    /// day, or by the user's group of the News test.
    /// </summary>
    public enum GlobalMessageShowModeId
    {
        ByMessage = 1,
        OnceADay = 2,
        AbTest = 3
    }

    /// <summary>
    /// An announcement with its position in the wrapper's GlobalMessages.
    /// </summary>
    public class MessagePair
    {
        public int Index;
        public GlobalMessage Message;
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
