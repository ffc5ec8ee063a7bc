/*
 * Builds the alliance request body just before it is sent. The payload is wrapped in an alliance
 * DTO and stamped with the user's alliance id and known revision. The request is then routed to
 * that alliance's segment and serialized into the request JSON.
 */
using System.Reflection;
using Assets.Model.Common.Logging;
using Assets.Dependencies.Logging;
using Assets.Model.Network.GameServer.Dto;
using Assets.Serialization;

namespace Assets.Model.Network.GameServer
{
    public class AllianceRequest<TValue> : GameRequest<AllianceRequestDto>
    {
        #region Constructor

        public AllianceRequest(string method, TValue value)
            : base(method)
        {
            Value = value;
        }

        #endregion

        #region Fields

        private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        #endregion

        #region Public members

        public TValue Value { get; private set; }

        #endregion

        #region GameRequest<TDto>

        protected override void OnSending()
        {
            if (Value is AllianceRequestDto)
            {
                Log.ErrorFormat("The value must not be RequestDto type: {0}", Value.GetType().Name);
            }

            // A Void type argument means there is no payload, so the plain DTO is sent without the
            // "o" field. Any other type carries Value there.
            var dto = typeof (TValue) == typeof (Void)
                          ? new AllianceRequestDto()
                          : new AllianceRequestDto<TValue>
                          {
                              Value = Value,
                          };

            // This must run before the AllianceNotes lookup below, because AllianceId is filled in
            // only here.
            AppModel.ServerAllianceRequestResponse.InitRequestDto(dto);

            var allianceNote = AppModel.AllianceNotes[dto.AllianceId];
            SetSegment(allianceNote.SegmentId);

            Dto = dto;
            Json = JsonC.ToJsonStr(dto);
        }

        #endregion
    }
}
