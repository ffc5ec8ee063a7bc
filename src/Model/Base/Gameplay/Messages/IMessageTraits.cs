using Assets.Model.Gameplay.Messages.Data;

namespace Assets.Model.Base.Gameplay.Messages
{
    /// <summary>
    /// A client's way of sorting messages into its mailbox groups.
    /// </summary>
    public interface IMessageTraits
    {
        int GetGroupId(Message message);
    }
}
