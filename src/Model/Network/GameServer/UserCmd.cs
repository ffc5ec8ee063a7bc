/*
 * User commands with no response value. UserCmd sends no data, UserCmdNoResult sends data of type
 * TIn, and Init builds and stores the request.
 */
namespace Assets.Model.Network.GameServer
{
   public class UserCmd : BaseUserCmd<Void, Void>
   {
      protected UserRequest<Void> Init (string method)
      {
         return Request = new UserRequest<Void> (method, null);
      }
   }

   public class UserCmdNoResult<TIn> : BaseUserCmd<TIn, Void>
   {
      protected UserRequest<TIn> Init (string method, TIn data)
      {
         return Request = new UserRequest<TIn> (method, data);
      }
   }
}
