using Assets.Model.Gameplay.Messages.Data;
using Assets.Model.Network.GameServer;


namespace Assets.Model.Gameplay.Messages.Commands
{
    public class MessageSendCmd:UserCmd<Message, long>
    {
        public MessageSendCmd(Message message)
        {
            // The message object itself is the request payload.
            Init("Messages.Send", message);
        }

        protected override void OnOkPartial(long messageId)
        {
            // The server's messageId is not written into the message. The request object is added
            // as is, with the second argument set to true.
            using (var user = AppModel.EditUser())
            {
                var message = Request.Value;
                user.Messages.AddMessage(message, true);
            }
        }
    }
}
