/*
 * User command with input and a typed result. Init stores the request, and the sealed
 * parameterless success hooks pass Response.Value to overloads that subclasses override for the
 * full or partial case.
 */
namespace Assets.Model.Network.GameServer
{
   public class UserCmd<TIn, TOut> : BaseUserCmd<TIn, TOut>
   {
      protected UserRequest<TIn> Init (string method, TIn data)
      {
         return Request = new UserRequest<TIn> (method, data);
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
