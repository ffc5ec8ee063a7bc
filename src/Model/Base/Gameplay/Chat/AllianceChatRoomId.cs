namespace Assets.Model.Base.Gameplay.Chat
{
    /// <summary>
    /// Alliance chat room, numbered as the keys of the rooms' dictionary from the server.
    /// </summary>
    public enum AllianceChatRoomId
    {
    }
}
