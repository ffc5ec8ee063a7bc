/*
 * Game-server commands that send one request and dispatch its outcome. The four thin base classes
 * differ only in whether they take a request payload and whether they return a typed result; the
 * typed ones hand Response.Dto to an abstract OnOk(result). BaseGameCmd hooks the HTTP lifecycle.
 * It records the current user session at start and drops every later callback once that session
 * has changed, unless IgnoreUserSession was called. Successes reset the shared error counter, and
 * failures raise a popup event whose buttons can restart login. Fluent setters register handlers
 * on a CmdNotifier and return the command for chaining.
 */
using System;
using System.Reflection;
using Assets.Model.Common.Analytics;
using Assets.Model.Common.Errors;
using Assets.Model.Common.Events;
using Assets.Model.Common.Logging;
using Assets.Dependencies.Logging;
using Assets.Model.Gameplay.Login;
using Assets.Model.Network.GameServer.Dto;
using Assets.Model.Network.GameServer.Utils;
using Assets.Model.Network.HttpServer;
using Assets.ViewModel;
using Assets.ViewModel.Popups;

namespace Assets.Model.Network.GameServer
{
    public abstract class GameCmd : BaseGameCmd<GameRequest, GameResponse>
    {
        /// <summary>
        /// Init stores the new request in Request and returns it so the caller can configure it
        /// further, for example with SetSegment.
        /// </summary>
        protected GameRequest Init(string method)
        {
            return Request = new GameRequest(method);
        }
    }

    /// <summary>
    /// Sends a payload and reports only success or failure, with no typed result.
    /// </summary>
    public abstract class GameCmdNoResult<TIn> : BaseGameCmd<GameRequest<TIn>, GameResponse>
    {
        protected GameRequest<TIn> Init(string method, TIn data)
        {
            return Request = new GameRequest<TIn>(method, data);
        }
    }

    public abstract class GameCmd<TOut> : BaseGameCmd<GameRequest, GameResponse<TOut>>
    {
        protected GameRequest Init(string method)
        {
            return Request = new GameRequest(method);
        }

        /// <summary>
        /// Sealed: subclasses implement the typed overload, which receives the parsed Response.Dto.
        /// </summary>
        protected override sealed void OnOk()
        {
            OnOk(Response.Dto);
        }

        protected abstract void OnOk(TOut result);
    }

    public abstract class GameCmd<TIn, TOut> : BaseGameCmd<GameRequest<TIn>, GameResponse<TOut>>
    {
        protected GameRequest<TIn> Init(string method, TIn data)
        {
            return Request = new GameRequest<TIn>(method, data);
        }

        /// <summary>
        /// Sealed for the same reason as in GameCmd&lt;TOut&gt;: the typed result reaches
        /// subclasses only through OnOk(TOut).
        /// </summary>
        protected override sealed void OnOk()
        {
            OnOk(Response.Dto);
        }

        protected abstract void OnOk(TOut result);
    }

    public abstract class BaseGameCmd<TRequest, TResponse> : HttpCmd<TRequest, TResponse>, IGameCmd, ICmd
        where TRequest : GameRequest
        where TResponse : GameResponse, new()
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The user session number captured in OnHttpStarting, compared against
        /// AppModel.CurrentUserSession in every later callback.
        /// </summary>
        private int _userSession;
        private bool _ignoreUserSession;
        /// <summary>
        /// Set by DisableErrorPopup. While it is set, HandleError raises its event only when a
        /// relogin is needed.
        /// </summary>
        private bool _errorPopupDisabled;

        protected readonly CmdNotifier<IGameCmd> Notifier;
        /// <summary>
        /// Reported through Category; it is left at its default unless a subclass assigns it.
        /// </summary>
        protected EventCategory EventCategory;

        GameRequest IGameCmd.Request
        {
            get { return Request; }
        }

        GameResponse IGameCmd.Response
        {
            get { return Response; }
        }

        string ICmd.Tag
        {
            get { return Request.Tag; }
        }

        public EventCategory Category
        {
            get { return EventCategory; }
        }

        protected BaseGameCmd()
        {
            // Created here, so the If* handlers can be registered by chaining before the command
            // runs.
            Notifier = new CmdNotifier<IGameCmd>(this);
        }

        public BaseGameCmd<TRequest, TResponse> SwitchNotifierToSyncMode()
        {
            Notifier.SwitchToSyncMode();
            return this;
        }

        public BaseGameCmd<TRequest, TResponse> IgnoreUserSession()
        {
            _ignoreUserSession = true;
            return this;
        }

        /// <summary>
        /// Sends the request to a segment of the given cluster (from AppModel.Auth) instead of the
        /// current segment; an unknown cluster leaves the address as it is.
        /// </summary>
        public BaseGameCmd<TRequest, TResponse> SetCluster(int clusterId)
        {
            var clusters = AppModel.Auth.GetClusters();
            var cluster = clusters == null ? null : clusters.Find(c => c.Id == clusterId);
            if (cluster != null && cluster.SegmentAddresses != null && cluster.SegmentAddresses.Count > 0)
            {
                // Picks one address at random. With three addresses, Next(3) yields 0, 1 or 2, so
                // each segment is equally likely.
                Request.SetAddress(cluster.SegmentAddresses[new Random().Next(cluster.SegmentAddresses.Count)]);
            }
            else
            {
                Log.WarnFormat("{0}: no segment known for cluster {1}", Request.Tag, clusterId);
            }
            return this;
        }

        /// <summary>
        /// A failure of this command then shows a popup only when a relogin is needed.
        /// </summary>
        public BaseGameCmd<TRequest, TResponse> DisableErrorPopup()
        {
            _errorPopupDisabled = true;
            return this;
        }

        public BaseGameCmd<TRequest, TResponse> IfStarting(Action<IGameCmd> handler)
        {
            Notifier.SetOnStarting(handler);
            return this;
        }

        public BaseGameCmd<TRequest, TResponse> IfOk(Action<IGameCmd> handler)
        {
            Notifier.SetOnOk(handler);
            return this;
        }

        public BaseGameCmd<TRequest, TResponse> IfError(Action<IGameCmd> handler)
        {
            Notifier.SetOnError(handler);
            return this;
        }

        public BaseGameCmd<TRequest, TResponse> IfFinished(Action<IGameCmd> handler)
        {
            Notifier.SetOnFinished(handler);
            return this;
        }

        /// <summary>
        /// The default returns false, and OnHttpStarting passes this value back to the HTTP base
        /// unchanged.
        /// </summary>
        protected virtual bool OnStarting()
        {
            return false;
        }

        /// <summary>
        /// The faultDto passed in comes from Response.FaultDto when OnError_noexcept calls this.
        /// The log shows the consecutive error count against its limit of 3.
        /// </summary>
        protected virtual void OnError(FaultDto faultDto)
        {
            Log.WarnFormat("{0}: ERROR, FaultDto - {1}\n{2}/{3}", Request.Tag, Response.FaultDto.ToString(),
                           GameServerConnectionStatus.ErrorsInRaw, GameServerConnectionStatus.MaxErrorsInRow);

            HandleError(faultDto, ErrorSource.GameCommand);
        }

        protected virtual void OnFinished()
        {
        }

        #region Overrides

        protected abstract void OnOk();

        #endregion

        /// <summary>
        /// needRelogin is true once 3 errors in a row are counted. For sources other than
        /// AutoRefresh, an AnotherUserSessionIsActive fault also forces relogin and makes it
        /// non-silent. The event is raised unless popups are suppressed (handleIfReloginOnly or
        /// DisableErrorPopup), and a needed relogin overrides the suppression. Example: with popups
        /// disabled and the counter at 2 nothing is shown, while at 3 the relogin popup appears.
        /// </summary>
        protected void HandleError(FaultDto faultDto, ErrorSource source, bool handleIfReloginOnly = false)
        {
            bool needRelogin = GameServerConnectionStatus.IsReloginRequired();
            bool isSilent = true;

            if (source != ErrorSource.AutoRefresh)
            {
                needRelogin |= faultDto.ErrorCode == ErrorCode.AnotherUserSessionIsActive;
                isSilent = faultDto.ErrorCode != ErrorCode.AnotherUserSessionIsActive;
            }

            if (!(handleIfReloginOnly || _errorPopupDisabled) || needRelogin)
            {
                StaticEvent.DispatchEnqueue(new GlobalEventGameCmdError
                    {
                        Command = this,
                        Message = AppModel.Errors.GetMessage(faultDto, source),
                        Buttons = AppModel.Errors.GetButtons(faultDto, source, needRelogin),
                        NativePopup = AppModel.Errors.NeedNativePopup(faultDto, source),
                        ResultProcessingAction = (result) =>
                            {
                                switch (result)
                                {
                                    case DialogResult.Relogin:
                                        // An ordinary failure restarts with normal authentication;
                                        // a competing session (isSilent false) demands strict user
                                        // interaction.
                                        AuthenticateUtils.Option = isSilent
                                                                       ? AuthenticateUtils.AuthOption.Normal
                                                                       : AuthenticateUtils.AuthOption.StrictInteractionRequired;
                                        AppViewModel.Restart();
                                        break;
                                    case DialogResult.Support:
                                        AppViewModel.Support.ShowConversation();
                                        break;
                                    case DialogResult.Logoff:
                                        // Logoff always asks the user to sign in interactively
                                        // after the restart.
                                        AuthenticateUtils.Option = AuthenticateUtils.AuthOption.InteractionRequired;
                                        AppViewModel.Restart();
                                        break;
                                }
                            },
                    });
            }
        }

        protected sealed override bool OnHttpStarting()
        {
            // Captured first, so every later callback compares against the session that was
            // current when the request began.
            _userSession = AppModel.CurrentUserSession;

            EventAnalytics.LogEvent(AppModel.Analytics, this);

            // The finally block makes the starting handlers run even when OnStarting throws; the
            // exception still propagates.
            try
            {
                return OnStarting();
            }
            finally
            {
                Notifier.OnStarting();
            }
        }

        protected sealed override void OnHttpOk(bool fromCommandCahce = false)
        {
            // A reply for an older user session is dropped entirely, with no counter reset and no
            // handlers, unless IgnoreUserSession was called.
            if (_userSession != AppModel.CurrentUserSession && !_ignoreUserSession)
            {
                return;
            }

            // Any HTTP success resets the consecutive error count, including one whose body turns
            // out to be a fault reply.
            GameServerConnectionStatus.OnHttpOk();

            // With fromCommandCahce set, the response is used as already filled, and HttpDataText
            // is not parsed.
            if (!fromCommandCahce)
            {
                // False means the body was a fault reply, which goes down the error path instead
                // of OnOk. Signature and parse failures throw out of InitJsonOnOk instead.
                if (!Response.InitJsonOnOk(Request))
                {
                    OnError_noexcept();
                    return;
                }
            }

            OnOk();
            Notifier.OnOk();
        }

        protected sealed override void OnHttpError(Exception e)
        {
            if (_userSession != AppModel.CurrentUserSession && !_ignoreUserSession)
            {
                return;
            }

            // User explicitly aborted? Don't count errors
            if (!ExplicitlyAborted)
            {
                // Not client logic error? Not "real" server/connection error
                if (!(e is ClientLogicException))
                {
                    GameServerConnectionStatus.OnHttpError();
                }
            }

            // The exception becomes the FaultDto that OnError and the error handlers see.
            Response.InitJsonOnError(Request, e);
            OnError_noexcept();
        }

        protected sealed override void OnHttpFinished()
        {
            if (_userSession != AppModel.CurrentUserSession && !_ignoreUserSession)
            {
                return;
            }

            OnFinished_noexcept();
        }

        private void OnError_noexcept()
        {
            // An exception from OnError is logged and swallowed, so the notifier's error handlers
            // still run.
            try
            {
                OnError(Response.FaultDto);
            }
            catch (Exception e)
            {
                Log.Error(string.Format("{0}: OnError() exception", Request?.Tag), e);
            }

            Notifier.OnError();
        }

        private void OnFinished_noexcept()
        {
            // Likewise, a throwing OnFinished never prevents the finished handlers from running.
            try
            {
                OnFinished();
            }
            catch (Exception e)
            {
                Log.Error(string.Format("{0}: OnFinished() exception", Request?.Tag), e);
            }

            Notifier.OnFinished();
        }
    }
}

namespace Assets
{
    using Assets.Model.Network.GameServer;

    /// <summary>
    /// Subscriptions for handlers that take no command. Being extensions, they are chosen only
    /// when no instance overload fits, so a parameterless anonymous method still binds there.
    /// </summary>
    public static class GameCmdHandlerExtensions
    {
        public static BaseGameCmd<TRequest, TResponse> IfStarting<TRequest, TResponse>(this BaseGameCmd<TRequest, TResponse> cmd, Action handler)
            where TRequest : GameRequest
            where TResponse : GameResponse, new()
        {
            // Each of these adapters wraps the parameterless handler in a lambda that ignores the
            // command argument.
            return cmd.IfStarting(c => handler());
        }

        public static BaseGameCmd<TRequest, TResponse> IfOk<TRequest, TResponse>(this BaseGameCmd<TRequest, TResponse> cmd, Action handler)
            where TRequest : GameRequest
            where TResponse : GameResponse, new()
        {
            return cmd.IfOk(c => handler());
        }

        public static BaseGameCmd<TRequest, TResponse> IfError<TRequest, TResponse>(this BaseGameCmd<TRequest, TResponse> cmd, Action handler)
            where TRequest : GameRequest
            where TResponse : GameResponse, new()
        {
            return cmd.IfError(c => handler());
        }

        public static BaseGameCmd<TRequest, TResponse> IfFinished<TRequest, TResponse>(this BaseGameCmd<TRequest, TResponse> cmd, Action handler)
            where TRequest : GameRequest
            where TResponse : GameResponse, new()
        {
            return cmd.IfFinished(c => handler());
        }

        public static WrapperCmd<TOutput> IfOk<TOutput>(this WrapperCmd<TOutput> cmd, Action handler)
        {
            return cmd.IfOk(c => handler());
        }

        public static WrapperCmd<TOutput> IfError<TOutput>(this WrapperCmd<TOutput> cmd, Action handler)
        {
            return cmd.IfError(c => handler());
        }

        public static WrapperCmd<TOutput> IfFinished<TOutput>(this WrapperCmd<TOutput> cmd, Action handler)
        {
            return cmd.IfFinished(c => handler());
        }
    }
}
