/*
 * Holds the three text parts of a command error message.
 */
namespace Assets.Model.Network.GameServer.Utils
{
   public class CmdErrorMessage
   {
      public string MainMessage;
      public string ExceptionMessage;
      public string StepsMessage;
   }
}
