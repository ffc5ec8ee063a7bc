using System.Collections.Generic;
using Assets.Model.Gameplay.Messages.Data;

namespace Assets.Model.Base.Gameplay.Messages
{
    /// <summary>
    /// Where the user's messages are read from: the messages, the dialogs built from them and the
    /// adviser reports among them.
    /// </summary>
    public interface IMessagesRepository
    {
        IEnumerable<Message> Messages { get; }

        IEnumerable<MessageDialog> Dialogs { get; }

        Message GetMessage(long messageId);

        IEnumerable<Message> GetReports(params AdviserTypeId[] adviserTypes);
    }
}
