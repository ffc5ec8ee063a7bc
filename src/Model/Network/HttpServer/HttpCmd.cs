/*
 * Runs one HTTP request per command object and reports the outcome through overridable callbacks.
 * Execute checks that a request is set and moves the state from ready to running. Start then
 * either finishes at once when OnHttpStarting returns true, or queues the rest to the thread pool.
 * There the HTTP cache is checked, the web request is built, any body is sent and the response is
 * read through Begin/End callbacks, while a one-shot timer calls Abort after Timeout milliseconds.
 * A successful run calls OnHttpOk and then OnHttpFinished; any exception caught along the way goes
 * to HandleException, which calls OnHttpError and then OnHttpFinished.
 */
namespace Assets.Model.Network.HttpServer
{
    using Caching;
    using Common.Errors;
    using Common.Logging;
    using Assets.Dependencies.Logging;
    using System;
    using System.Diagnostics;
    using System.Net;
    using System.Reflection;
    using System.Threading;
    using Utils;

    /// <summary>
    /// Интерфейс HTTP команды</summary>
    public abstract class HttpCmd
    {
        protected HttpCmd()
        {
        }

        /// <summary>
        /// Runs before the first command is constructed. It caps ServicePointManager connections
        /// per host at 10 and touches HttpsHandler.Init so that the certificate callback is
        /// installed before any request is sent.
        /// </summary>
        static HttpCmd()
        {
            ServicePointManager.DefaultConnectionLimit = 10;
            HttpsHandler.Init();
        }
    }

    /// <summary>
    /// Http команда, реализует механизм Http-запросов, обработки ошибок и преждевременного закрытия запроса
    /// В дочернем классе можно реализовать OnHttpOk()
    /// </summary>
    /// <typeparam name="TRequest">Тип запроса</typeparam>
    /// <typeparam name="TResponse">Тип ответа</typeparam>
    public abstract class HttpCmd<TRequest, TResponse> : HttpCmd, IHttpCmd where TRequest : HttpRequest where TResponse : HttpResponse, new()
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private const int DefaultTimeout = 30000; // 30s - default timeout to stop command

        private TRequest _request;
        /// <summary>
        /// Moves only from 0 to 1 in Execute and from 1 to 2 in Abort, and is never reset, so a
        /// command runs at most once and can be aborted only while running.
        /// </summary>
        private int _state; // 0-ready;1-run;2-aborted

        #region Properties

        /// <summary>
        /// Объект запроса. Может быть установлен как вручную, через инициализатор, так и через InitRequest().
        /// Нельзя использовать при выполняющейся команде или после её выполнения - создавайте новую команду
        /// </summary>
        public TRequest Request
        {
            get
            {
                return _request;
            }
            set
            {
                // Assignment is allowed only while no request is set, so a request cannot be
                // replaced once it has been assigned.
                if (_request != null)
                {
                    throw new InvalidOperationException(@"The request is already set");
                }

                _request = value;
            }
        }

        /// <summary>
        /// Объект ответа
        /// </summary>
        public TResponse Response { get; private set; }

        /// <summary>
        /// Следует ли кэшировать ответ на запрос?
        /// Важно установить до вызова Execute
        /// </summary>
        public bool UseHttpCache { get; set; }

        /// <summary>
        /// Таймаут выполнения запроса
        /// </summary>
        public int Timeout { get; set; }

        #endregion

        protected HttpCmd()
        {
            Timeout = DefaultTimeout;
        }

        /// <summary>
        /// Запуск команды
        /// </summary>
        public virtual void Execute()
        {
            if (_request == null)
            {
                throw new InvalidOperationException(@"Request must be set before command execution (e.g. use InitRequest() method)");
            }

            // The compare-exchange succeeds only from the ready state; since nothing resets the
            // state, calling Execute again after a run has finished also throws here.
            if (Interlocked.CompareExchange(ref _state, 1, 0) != 0)
            {
                throw new InvalidOperationException(@"Cannot execute because execution is in progress");
            }

            Start();
        }

        /// <summary>
        /// Прерывает выполнение команды
        /// </summary>
        public void Abort()
        {
            try
            {
                // Only a running command can be aborted; a ready or already aborted command
                // returns quietly. The state changes before the request is checked, so an abort
                // that lands before the web request exists is still caught by the
                // ExplicitlyAborted check in BeginGetRequestStream.
                if (Interlocked.CompareExchange(ref _state, 2, 1) != 1)
                {
                    return;
                }

                HttpWebRequest req = _httpWebRequest;

                if (req == null)
                {
                    return;
                }

                StopTimer();
                // Aborting the web request makes the pending Begin/End callback fail, and that
                // exception reaches HandleException, which finishes the command.
                req.Abort();
            }
            catch (Exception e)
            {
                Log.Error(string.Format("{0}: Abort() exception", Request?.Tag), e);
            }
        }

        #region Виртуальные методы

        /// <summary>
        /// Вызывается при успешном завершении запроса
        /// </summary>
        /// <param name="fromCommandCahe">Выполнен из кэша?</param>
        protected abstract void OnHttpOk(bool fromCommandCahe = false);

        /// <summary>
        /// Вызывается, если во время запроса возникло исключение.
        /// В дочернем классе этот метод метод должен организовывать вывод заметного для пользователя сообщения об ошибке.
        /// </summary>
        protected abstract void OnHttpError(Exception e);

        /// <summary>
        /// Вызывается до начала выполнения запроса
        /// </summary>
        protected virtual bool OnHttpStarting()
        {
            // Returning true makes Start finish on the caller's thread with OnHttpOk(true), with
            // no network or HTTP cache access.
            return false;
        }

        /// <summary>
        /// Вызывается после успешного или неуспешного завершения запроса
        /// </summary>
        protected virtual void OnHttpFinished()
        {
        }
        #endregion

        #region Обработка процесса запроса в неизолированном домене

        /// <summary>
        /// Set in BeginGetRequestStream and cleared when a network run finishes; Abort reads it to
        /// cancel the live request.
        /// </summary>
        private HttpWebRequest _httpWebRequest;
        private Stopwatch _stopwatch;
        /// <summary>
        /// One-shot timeout timer, created only after the web request exists and disposed by
        /// StopTimer.
        /// </summary>
        private Timer _timer;

        private void Start()
        {
            // Counted before anything can fail, so RequestTotal also includes the runs later
            // counted in RequestFailed.
            Interlocked.Increment(ref HttpCmdStats.RequestTotal);

            try
            {
                _stopwatch = Stopwatch.StartNew();
                // A fresh response exists before any hook runs, so OnHttpStarting and
                // HandleException can fill it.
                Response = new TResponse();

                if (OnHttpStarting())
                {
                    Log.InfoFormat(@"{0}: OK ({1}, {2}ms) - on starting ({3})",
                        Request.Tag,
                        Request.HttpMethod,
                        _stopwatch.ElapsedMilliseconds,
                        Request.Url);

                    OnHttpOk(true);
                    OnHttpFinished_noexcept();
                    _stopwatch = null;
                    return;
                }

                // The remaining steps run on a pool thread, so Execute returns before the request
                // completes.
                ThreadPool.QueueUserWorkItem(BeginGetRequestStream);
            }
            catch (Exception e)
            {
                HandleException(e);
            }
        }

        private void BeginGetRequestStream(object workItemState)
        {
            try
            {
                // Check for HTTP cache
                if (UseHttpCache)
                {
                    var cacheItem = HttpCache.Get(Request.Url);

                    // A cached body is used only when its item reports SavedToFile; otherwise the
                    // request goes to the network and the body is written to the cache in
                    // EndGetResponse.
                    if (cacheItem != null && cacheItem.SavedToFile)
                    {
                        cacheItem.Read(Response);
                        Log.InfoFormat(@"{0}: OK ({1}ms, {2}) - from HTTP cache ({3})",
                            Request.Tag,
                            Request.HttpMethod,
                            _stopwatch.ElapsedMilliseconds, 
                            Request.Url);

                        OnHttpOk(false);
                        OnHttpFinished_noexcept();
                        _stopwatch = null;
                        return;
                    }
                }

                _httpWebRequest = Request.BuildWebRequest();

                // An abort that arrived while _httpWebRequest was still null only changed the
                // state, so here it becomes a RequestCanceled WebException that goes through
                // HandleException.
                if (ExplicitlyAborted)
                {
                    throw new WebException(@"Expilicitly aborted", WebExceptionStatus.RequestCanceled);
                }

                // Due once after Timeout ms, with no period. When it fires it logs the timeout and
                // calls Abort, which sets the aborted state, so LogException does not log the
                // resulting failure a second time.
                _timer = new Timer(timerState =>
                {
                    var r = Request;
                    var sw = _stopwatch;
                    Log.WarnFormat(@"{0}: TIMEOUT ({1}ms, {2})", r?.Tag, sw?.ElapsedMilliseconds ?? -1, r?.HttpMethod);
                    Abort();
                }, null, Timeout, System.Threading.Timeout.Infinite);

                // Without a body the response is requested directly. With one, ContentLength is
                // set from the byte count and the body is written in EndGetRequestStream before
                // the response is requested.
                if (Request.HttpBody == null)
                {
                    _httpWebRequest.BeginGetResponse(EndGetResponse, null);
                }
                else
                {
                    _httpWebRequest.ContentLength = Request.HttpBody.Length;
                    _httpWebRequest.BeginGetRequestStream(EndGetRequestStream, null);
                }
            }
            catch (Exception e)
            {
                HandleException(e);
            }
        }

        private void EndGetRequestStream(IAsyncResult r)
        {
            try
            {
                byte[] httpData = Request.HttpBody;

                using (var requestStream = _httpWebRequest.EndGetRequestStream(r))
                {
                    requestStream.Write(httpData, 0, httpData.Length);
                }

                _httpWebRequest.BeginGetResponse(EndGetResponse, null);
            }
            catch (Exception e)
            {
                HandleException(e);
            }
        }

        private void EndGetResponse(IAsyncResult r)
        {
            try
            {
                HttpStatusCode httpCode;
                string contentEncoding = null;
                string contentType = null;
                string characterSet = null;
                long contentLength = -1;

                byte[] httpData = null;

                // EndGetResponse throws a WebException for aborted requests and for error status
                // codes, so those cases go to HandleException and never reach InitHttpOnOk.
                using (var httpWebResponse = (HttpWebResponse)_httpWebRequest.EndGetResponse(r))
                {
                    httpCode = httpWebResponse.StatusCode;

                    // Headers, body and ResponseLength are read only for 200 OK; for any other
                    // status that reaches this point, httpData stays null and contentLength stays
                    // -1.
                    if (httpCode == HttpStatusCode.OK)
                    {
                        // IMPORTANT: сначала запрашиваем эти значения! В противном случае получим IOException при чтении потока
                        contentEncoding = httpWebResponse.ContentEncoding;
                        contentType = httpWebResponse.ContentType;
                        characterSet = httpWebResponse.CharacterSet;
                        contentLength = httpWebResponse.ContentLength;

                        // Если сервер отправил зазипованный ответ, анзипуем его
                        StreamEncodingType encodingType = StreamUtils.GetEncodingType(contentEncoding);

                        using (var dataStream = StreamUtils.GetStream(httpWebResponse.GetResponseStream(), encodingType))
                        {
                            httpData = StreamUtils.ReadFromStream(dataStream);
                        }

                        Interlocked.Add(ref HttpCmdStats.ResponseLength, contentLength);
                    }

                    // Stopped only after the body has been read, so a slow body download still
                    // counts toward the timeout.
                    StopTimer();
                }

                Response.InitHttpOnOk(httpCode, contentType, characterSet, httpData);

                // Save to cache if needed
                if (UseHttpCache)
                {
                    // The item for this URL receives the body, content type and charset and is
                    // attached to the response.
                    var cacheItem = HttpCache.Get(Request.Url);
                    cacheItem.Write(Response);
                    Response.HttpCacheItem = cacheItem;
                }

                // Sizes are logged in KB: the Content-Length header, the decompressed HttpData
                // length and the decoded text length in thousands of characters. For example, a
                // 20480-byte gzip body that unpacks to 61440 bytes of HTML logs "20KB (60KB to
                // 60KCh as gzip + ...".
                Log.InfoFormat(
                    @"{0}: OK ({1}) - {2}ms, {3:0.##}KB ({4:0.##}KB to {5:0.##}KCh as {6}{7})",
                    Request.Tag,
                    Request.HttpMethod,
                    _stopwatch.ElapsedMilliseconds,
                    contentLength / 1024d,
                    Response.HttpData.Length / 1024d,
                    Response.HttpDataText == null ? 0 : Response.HttpDataText.Length / 1024d,
                    string.IsNullOrEmpty(contentEncoding) ? string.Empty : contentEncoding + @" + ",
                    contentType
                );

                OnHttpOk(false);
                OnHttpFinished_noexcept();
                _stopwatch = null;
                _httpWebRequest = null;
            }
            catch (Exception e)
            {
                HandleException(e);
            }
        }

        /// <summary>
        /// Central failure path for every stage. It counts the failure, logs it, stops the timer
        /// and stores the exception on the response, then calls OnHttpError and OnHttpFinished; the
        /// inner try keeps a failure in that bookkeeping from skipping the callbacks.
        /// </summary>
        private void HandleException(Exception e)
        {
            Interlocked.Increment(ref HttpCmdStats.RequestFailed);

            try
            {
                // An ObjectDisposedException is reported as a RequestCanceled WebException whose
                // message starts with "Aborted by timeout", keeping the original as the inner
                // exception.
                if (e is ObjectDisposedException)
                {
                    e = new WebException(@"Aborted by timeout: " + e.Message, e, WebExceptionStatus.RequestCanceled, null);
                }

                LogException(e);

                StopTimer();

                if (Response != null)
                {
                    Response.InitHttpOnError(e);
                }
            }
            catch (Exception he)
            {
                Log.Error(string.Format("{0}: DOUBLE EXCEPTION", Request?.Tag), he);
            }

            OnHttpError_noexcept(e);
            OnHttpFinished_noexcept();
            _stopwatch = null;
            _httpWebRequest = null;
        }

        #endregion

        /// <summary>
        /// True once Abort has moved the state to 2, including aborts started by the timeout timer.
        /// </summary>
        public bool ExplicitlyAborted { get { return _state == 2; } }

        private void LogException(Exception e)
        {
            // Aborted commands, timeouts included, are not logged here; a timeout has already been
            // logged as a warning by the timer callback.
            if (ExplicitlyAborted)
            {
                return;
            }

            var message = string.Format("{0}: ERROR, {1} - {2}\n{3}ms",
                    Request.Tag,
                    Request.HttpMethod,
                    e.Message,
                    _stopwatch.ElapsedMilliseconds);

            if (IsWarnException(e)) Log.Warn(message, e);
            else Log.Error(message, e);
        }

        /// <summary>
        /// Chooses the log level. ClientLogicException, connection-level WebException statuses and
        /// protocol errors with status 503, 500 or 408 are warnings; anything else, such as a 404
        /// ProtocolError, is logged as an error. Subclasses can override this to change the set.
        /// </summary>
        protected virtual bool IsWarnException(Exception e)
        {
            if (e is ClientLogicException) return true;
            var we = e as WebException;

            if (we != null)
            {
                switch (we.Status)
                {
                    case WebExceptionStatus.ConnectFailure:
                    case WebExceptionStatus.ReceiveFailure:
                    case WebExceptionStatus.SendFailure:
                    case WebExceptionStatus.ConnectionClosed:
                        return true;
                    case WebExceptionStatus.ProtocolError:
                        var response = we.Response as HttpWebResponse;

                        if (response != null)
                        {
                            switch (response.StatusCode)
                            {
                                case HttpStatusCode.ServiceUnavailable:
                                case HttpStatusCode.InternalServerError:
                                case HttpStatusCode.RequestTimeout:
                                    return true;
                            }
                        }
                        break;
                }
            }

            return false;
        }

        /// <summary>
        /// An exception thrown by the subclass handler is logged and swallowed, so OnHttpFinished
        /// still runs after it.
        /// </summary>
        private void OnHttpError_noexcept(Exception e)
        {
            try
            {
                OnHttpError(e);
            }
            catch (Exception e2)
            {
                Log.Error(string.Format("{0}: OnHttpError() exception", Request?.Tag), e2);
            }
        }

        /// <summary>
        /// Logs and swallows a failure in the subclass hook so that the clearing of _stopwatch and
        /// _httpWebRequest that follows still happens.
        /// </summary>
        private void OnHttpFinished_noexcept()
        {
            try
            {
                OnHttpFinished();
            }
            catch (Exception e2)
            {
                Log.Error(string.Format("{0}: OnHttpFinished() exception", Request?.Tag), e2);
            }
        }

        /// <summary>
        /// Called from Abort, EndGetResponse and HandleException; it disposes the timer and clears
        /// the field, so a later call finds null and does nothing.
        /// </summary>
        private void StopTimer()
        {
            if (_timer != null)
            {
                lock (_timer)
                {
                    if (_timer != null)
                    {
                        _timer.Dispose();
                        _timer = null;
                    }
                }
            }
        }
    }
}
