/*
 * Request for a user command. On sending, it wraps Value in a RequestDto, or sends a bare
 * RequestDto when TValue is Void. It then lets RequestResponseManager add the shared user state
 * and stores both the DTO and its JSON.
 */
using Assets.Model.Common.Logging;
using Assets.Dependencies.Logging;
using Assets.Model.Gameplay;
using Assets.Model.Network.GameServer.Dto;
using Assets.Serialization;
using System;
using System.Reflection;

namespace Assets.Model.Network.GameServer
{
   public class UserRequest<TValue> : GameRequest<RequestDto>
   {
      private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

      public UserRequest(string method, TValue value)
         : base(method)
      {
         Value = value;
      }

      public TValue Value { get; private set; }

      protected override void OnSending()
      {
         // This is only logged; the request is still built with the value nested inside.
         if (Value is RequestDto)
            Log.ErrorFormat("The value must not be RequestDto type: {0}", Value.GetType().Name);

         var dto = typeof(TValue) == typeof(Void)
            ? new RequestDto()
            : new RequestDto<TValue> { Value = Value };

         AppModel.ServerRequestResponse.InitRequestDto(dto);

         Dto = dto;
         Json = JsonC.ToJsonStr(dto);
      }
   }
}
