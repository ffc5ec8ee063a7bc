/*
 * Sends the periodic auto-refresh request, built in the constructor after the chat hook has filled
 * it. A response is applied only when background commands are allowed, and chat is told either
 * way. On error the request is undone, and unless the abort was explicit it is logged and handled.
 */
namespace Assets.Model.Gameplay.AutoRefresh
{
    using Network.GameServer;
    using Network.GameServer.Dto;
    using Model.Common.Errors;

    public sealed class AutoRefreshCmd : GameCmd<AutoRefreshRequestDto, AutoRefreshResponseDto>
    {
        /// <summary>
        /// Timeout in milliseconds, here 45 seconds.
        /// </summary>
        public const int AbortTimeoutMs = 45000;

        public AutoRefreshCmd() : base()
        {
            Timeout = AbortTimeoutMs;

            RequestDto = new AutoRefreshRequestDto();
            AppModel.ServerRequestResponse.InitRequestDto(RequestDto);
            AppModel.Chat.AutorefreshStarting(RequestDto);

            Init("AutoRefresh", RequestDto);
        }

        static readonly Assets.Dependencies.Logging.ILog Log =
            Assets.Model.Common.Logging.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public AutoRefreshRequestDto RequestDto { get; private set; }

        protected override bool OnStarting()
        {
            Log.DebugFormat("sent {0}", (object)Request.Json);
            return false;
        }

        protected override void OnOk(AutoRefreshResponseDto result)
        {
            // Long responses are cut to 192 characters in the log.
            Log.DebugFormat("ok {0}", Response.Json.Length < 192 ? Response.Json : Response.Json.Substring(0, 192) + "...");

            if(AppModel.BackgroundGameCmdAllowed)
                AppModel.ServerRequestResponse.ProcessResponseDto(result);

            AppModel.Chat.AutorefreshSucceed(result);
        }

        protected override void OnError(FaultDto faultDto)
        {
            // Undo runs even for an explicit abort.
            AppModel.ServerRequestResponse.UndoRequestDto(RequestDto);

            if (!ExplicitlyAborted)
            {
                Log.WarnFormat("{0}: ERROR, FaultDto - {1}\n{2}/{3}", Request.Tag, Response.FaultDto,
                    GameServerConnectionStatus.ErrorsInRaw, 3);

                HandleError(faultDto, ErrorSource.AutoRefresh, true);
            }
        }
    }
}
