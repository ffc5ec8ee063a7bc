/*
 * Base for commands sent to the auth server over HTTP, together with the request and response
 * types they use. AuthRequest posts the serialized DTO as the body to the auth URL, with client
 * version and method headers. AuthResponse treats a body starting with "e" as a fault and
 * otherwise deserializes it into the typed DTO. The sealed OnHttp overrides connect the HTTP
 * lifecycle to the subclass hooks first, then to the handlers registered through the chained If
 * methods.
 */
using System;
using System.Reflection;
using Assets.Model.Common.Errors;
using Assets.Model.Common.Events;
using Assets.Model.Common.Logging;
using Assets.Dependencies.Logging;
using Assets.Model.Network.GameServer;
using Assets.Model.Network.GameServer.Dto;
using Assets.Model.Network.GameServer.Utils;
using Assets.Model.Network.HttpServer;
using Assets.Serialization;
using UnityEngine;

namespace Assets.Model.Network.AuthServer
{
    public abstract class AuthCmd<TIn, TOut> : HttpCmd<AuthRequest<TIn>, AuthResponse<TOut>>, IAuthCmd, ICmd
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Holds the handlers set by the If methods and fires each one after the matching subclass
        /// hook.
        /// </summary>
        protected readonly CmdNotifier<IAuthCmd> Notifier;

        AuthRequest IAuthCmd.Request { get { return Request; } }
        AuthResponse IAuthCmd.Response { get { return Response; } }
        string ICmd.Tag { get { return Request.Tag; } }

        protected AuthCmd()
        {
            Notifier = new CmdNotifier<IAuthCmd>(this);
        }

        /// <summary>
        /// Request stays unset until a subclass calls Init; the tag used by ICmd.Tag and the log
        /// messages is the method name given here.
        /// </summary>
        protected AuthRequest<TIn> Init(string method, TIn data)
        {
            return Request = new AuthRequest<TIn>(method, data);
        }

        /// <summary>
        /// Each of these methods returns this, so a command can be configured in one chained
        /// expression.
        /// </summary>
        public AuthCmd<TIn, TOut> SwitchNotifierToSyncMode()
        {
            Notifier.SwitchToSyncMode();
            return this;
        }

        public AuthCmd<TIn, TOut> IfStarting(Action<IAuthCmd> handler)
        {
            Notifier.SetOnStarting(handler);
            return this;
        }

        public AuthCmd<TIn, TOut> IfOk(Action<IAuthCmd> handler)
        {
            Notifier.SetOnOk(handler);
            return this;
        }

        public AuthCmd<TIn, TOut> IfError(Action<IAuthCmd> handler)
        {
            Notifier.SetOnError(handler);
            return this;
        }

        public AuthCmd<TIn, TOut> IfFinished(Action<IAuthCmd> handler)
        {
            Notifier.SetOnFinished(handler);
            return this;
        }

        /// <summary>
        /// Its result becomes the return value of OnHttpStarting, which goes back to the HTTP base
        /// class.
        /// </summary>
        protected virtual bool OnStarting()
        {
            return false;
        }

        protected abstract void OnOk();

        protected virtual void OnError(FaultDto faultDto)
        {
            // Logs the fault, then raises a global auth error event whose message is looked up
            // from the fault.
            Log.WarnFormat("{0}: ERROR FaultDto - {1}", Request.Tag, Response.FaultDto);
            HandleError(faultDto);
        }

        private void HandleError(FaultDto faultDto)
        {
            var eventParameter = new GlobalEventAuthCmdError
            {
                Command = this,
                Message = AppModel.Errors.GetMessage(faultDto, ErrorSource.Auth)
            };
            StaticEvent.DispatchEnqueue(eventParameter);
        }

        protected virtual void OnFinished()
        {
        }

        protected override bool IsWarnException(Exception e)
        {
            return e is ClientLogicException;
        }

        #region Wire

        /// <summary>
        /// Registered starting handlers run before the subclass OnStarting.
        /// </summary>
        protected sealed override bool OnHttpStarting()
        {
            Notifier.OnStarting();
            return OnStarting();
        }

        protected sealed override void OnHttpOk(bool fromCommandCache = false)
        {
            // A response served from the command cache skips parsing. Otherwise a fault body
            // switches to the error path, and OnOk and the ok handlers do not run.
            if(! fromCommandCache && ! Response.InitJsonOnOk())
            {
                OnError_noexcept();
                return;  
            }
            // Exceptions from OnOk are not caught here, unlike those from OnError and OnFinished.
            OnOk();
            Notifier.OnOk();
        }

        protected sealed override void OnHttpError(Exception e)
        {
            Response.InitJsonOnError(e);
            OnError_noexcept();
        }

        protected sealed override void OnHttpFinished()
        {
            OnFinished_noexcept();
        }

        #endregion

        #region Exception handlers

        private void OnError_noexcept()
        {
            // The error handlers still run when the subclass OnError throws; that exception is
            // only logged.
            try
            {
                OnError(Response.FaultDto);
            }
            catch (Exception error)
            {
                Log.Error(string.Format("{0}: OnError() exception", Request?.Tag), error);
            }
            Notifier.OnError();
        }

        private void OnFinished_noexcept()
        {
            try
            {
                OnFinished();
            }
            catch (Exception error)
            {
                Log.Error(string.Format("{0}: OnFinished() exception", Request?.Tag), error);
            }
            Notifier.OnFinished();
        }

        #endregion
    }

    #region Requests

    // Request

    public class AuthRequest<TDto> : AuthRequest
    {
        public TDto Dto { get; protected set; }

        public AuthRequest(string method, TDto dto) : base(method)
        {
            Dto = dto;
            // The DTO is serialized once here, so Json reflects the DTO as it was at construction.
            Json = JsonC.ToJsonStr(dto);
        }
    }

    public class AuthRequest : HttpRequest
    {
        public string ServerMethod { get; protected set; }
        public string Json { get; protected set; }

        public AuthRequest(string method)
        {
            // The URL comes from the auth server settings, while InitPost takes the client version
            // header from the game server credentials.
            Url = AppModel.Settings.AuthServer.AuthUrl;
            HttpMethod = "POST";
            Tag = method;

            ServerMethod = method;
        }

        /// <summary>
        /// Every auth request is sent as POST, with the JSON as its body.
        /// </summary>
        protected sealed override void OnPreBuildWebRequest()
        {
            // get is not supported
            InitPost();
        }

        private void InitPost()
        {
            var serverSettings = AppModel.Settings.GameServer;
            var credentials = serverSettings.Credentials;

            HttpHeaders.Add("client-ver", credentials.ClientVersion);
            HttpHeaders.Add("server-method", ServerMethod);

            SetHttpBody(Json);
        }
    }

    // Response

    public class AuthResponse<TDto> : AuthResponse
    {
        public TDto Dto { get; private set; }

        public AuthResponse()
        {
        }

        protected override void OnJsonOk()
        {
            Dto = JsonC.FromJsonStr<TDto>(Json);
        }
    }

    public class AuthResponse : HttpResponse
    {
        public string Json { get; private set; }
        public FaultDto FaultDto { get; private set; }

        public AuthResponse()
        {
        }

        protected virtual void OnJsonOk()
        {
        }

        protected virtual void OnJsonError()
        {
        }

        public bool InitJsonOnOk()
        {
            var text = HttpDataText;
            // A null body throws instead of returning false, so the caller gets an exception
            // rather than a fault.
            if(text == null) throw new Exception("Response JSON is null");

            // E.g. the body "e{...}" leaves Json as "{...}", parses it as FaultDto and returns
            // false; any other text is kept whole and parsed by OnJsonOk.
            if (text.StartsWith("e"))
            {
                Json = text.Substring(1);
                FaultDto = JsonC.FromJsonStr<FaultDto>(Json);
                return false;
            }
            
            Json = text;
            OnJsonOk();
            return true;
        }

        public void InitJsonOnError(Exception e)
        {
            // Transport failures are turned into a FaultDto built from the exception, so OnError
            // receives a fault object here too.
            FaultDto = new FaultDto(e);
            OnJsonError();
        }
    }

    #endregion


}
