/*
 * Response for a user command. A successful JSON reply is parsed, its Value is taken unless TValue
 * is Void, and the shared part goes to RequestResponseManager, whose result sets FullUserRefresh.
 * An error reply restores the state the request purged.
 */
using Assets.Model.Gameplay;
using Assets.Model.Network.GameServer.Dto;

namespace Assets.Model.Network.GameServer
{
   public class UserResponse<TValue> : GameResponse<ResponseDto>
   {
      public bool FullUserRefresh { get; private set; }
      public TValue Value { get; private set; }

      /// <summary>
      /// Sets only Value; FullUserRefresh keeps its default of false.
      /// </summary>
      public void InitFromCache(TValue value)
      {
         Value = value;
      }

      protected override void OnJsonOk()
      {
         if (typeof(TValue) == typeof(Void))
         {
            ParseJson<ResponseDto>();
         }
         else
         {
            var dto = ParseJson<ResponseDto<TValue>>();
            Value = dto.Value;
         }

         FullUserRefresh = AppModel.ServerRequestResponse.ProcessResponseDto (Dto);
      }

      protected override void OnJsonError(GameRequest request)
      {
         AppModel.ServerRequestResponse.UndoRequestDto(((GameRequest<RequestDto>)request).Dto);
      }
   }
}
