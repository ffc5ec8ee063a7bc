/*
 * User command with a typed result and no input data. Init stores a request with a null Void
 * value, and the sealed success hooks pass Response.Value to overridable typed overloads.
 */
namespace Assets.Model.Network.GameServer
{
   public class UserCmd<TOut> : BaseUserCmd<Void, TOut>
   {
      protected UserRequest<Void> Init (string method)
      {
         return Request = new UserRequest<Void> (method, null);
      }

      protected virtual void OnOkFull (TOut output)
      {
      }

      protected virtual void OnOkPartial (TOut output)
      {
      }

      protected sealed override void OnOkFull ()
      {
         OnOkFull (Response.Value);
      }

      protected sealed override void OnOkPartial ()
      {
         OnOkPartial (Response.Value);
      }
   }
}
