using Assets.Model.Common.Events;
using Assets.Model.Gameplay.Users;

namespace Assets.Model.Gameplay.Chat
{
    /// <summary>
    /// The user's chat settings. A server update replaces them whole and then raises ChatChanged
    /// (see UserGameData.Update).
    /// </summary>
    public class ChatSettingsWrapper
    {
        private readonly User _user;
        public readonly UserEvent ChatChanged = new UserEvent("ChatSettingsWrapper.ChatChanged");

        public ChatSettingsWrapper(User user)
        {
            _user = user;
        }

        /// <summary>
        /// Null when the user has no settings; every category is shown then.
        /// </summary>
        public UserChatSettings Get()
        {
            return _user.GameData.UserChatSettings;
        }
    }
}
