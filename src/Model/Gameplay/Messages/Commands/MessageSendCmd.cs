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
            // The request object is added with the second argument set to true, then takes the id
            // the server gave it.
            using (var user = AppModel.EditUser())
            {
                var message = Request.Value;
                user.Messages.AddMessage(message, true);
                message.Header.Id = messageId;
            }
        }
    }
}
