/*
 * Parses an alliance reply, using the typed DTO with its payload only when TValue is not Void. The
 * parsed DTO then goes to the alliance manager, which updates local alliance state.
 */
using Assets.Model.Network.GameServer.Dto;

namespace Assets.Model.Network.GameServer
{
    public class AllianceResponse<TValue> : GameResponse<AllianceResponseDto>
    {
        #region Public members

        public bool FullAllianceRefresh { get; private set; }

        public TValue Value { get; private set; }

        #endregion

        #region GameResponse<TDto>

        protected override void OnJsonOk()
        {
            if (typeof (TValue) == typeof (Void))
            {
                ParseJson<AllianceResponseDto>();
            }
            else
            {
                var responseDto = ParseJson<AllianceResponseDto<TValue>>();

                Value = responseDto.Value;
            }

            // False means the reply had no alliance data and the local revision was bumped instead
            // of refreshed.
            FullAllianceRefresh = AppModel.ServerAllianceRequestResponse.ProcessResponseDto(Dto);
        }

        #endregion
    }
}
