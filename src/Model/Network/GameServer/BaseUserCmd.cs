/*
 * Base for user commands. On success it calls OnOkFull or OnOkPartial, depending on whether the
 * response carried a full user refresh, and then normalizes the user data in a new edit context.
 */
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Normalization;

namespace Assets.Model.Network.GameServer
{
   public class BaseUserCmd<TIn, TOut> : BaseGameCmd<UserRequest<TIn>, UserResponse<TOut>>
   {
      protected virtual void OnOkFull()
      {
      }

      protected virtual void OnOkPartial()
      {
      }

      protected sealed override void OnOk()
      {
         if (Response.FullUserRefresh)
            OnOkFull();
         else
            OnOkPartial();

         // normalize gameplay objects
         using (var context = AppModel.EditUser())
            Normalizer.Normalize(context);
      }
   }
}
