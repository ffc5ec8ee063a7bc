/*
 * Sends a "RestoreCommandResult" game request for one request id, with failover disabled, and
 * passes the raw HTTP outcome to callbacks the caller sets beforehand. On success the body is read
 * with the response charset. A body starting with "e" is passed on as it is. Any other body must
 * pass a signature check against the request's seed, and a failed check throws. The status,
 * content type, charset and raw bytes then go to the result handler. Failures go to the error
 * handler. If a handler is not set, the outcome is only logged.
 */
using System;
using System.Net;
using System.IO;

using Assets.Model.Network.GameServer;
using Assets.Model.Base.Network.HttpServer.Utils;
using Assets.Model.Common.Logging;
using Assets.Model.Network.HttpServer;
using Assets.Dependencies.Logging;

namespace Assets.Model.Base.Network.HttpServer.Failover
{
    public class HttpFailoverCmd : HttpCmd<GameRequest<string>, GameResponse<string>>
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public delegate void ErrorDelegate(Exception e);
        public delegate void ResultDelegate(HttpStatusCode code, bool emptyResponse, string contentType, string characterSet, MemoryStream data);

        public HttpFailoverCmd(string requestId) : base (HttpFailover.Disabled)
        {
            Request = new GameRequest<string>("RestoreCommandResult", requestId);
        }

        private ResultDelegate _onResult;
        /// <summary>
        /// Both setters return this, so they chain: new
        /// HttpFailoverCmd(id).SetHttpResultHandler(r).SetHttpErrorHandler(e).
        /// </summary>
        public HttpFailoverCmd SetHttpResultHandler(ResultDelegate handler)
        {
            _onResult = handler;
            return this;
        }

        private ErrorDelegate _onError;
        public HttpFailoverCmd SetHttpErrorHandler(ErrorDelegate handler)
        {
            _onError = handler;
            return this;
        }

        protected override void OnHttpOk(bool fromCommandCahe = false)
        {
            Log.Warn("Http OK for RestoreResultCmd");

            var reponseData = Response.HttpData;
            if (reponseData == null)
            {
                throw new Exception("Response JSON is null");
            }

            var emptyResponse = false;

            var reader = new ResponseReader(reponseData, Response.HttpCharset);
            // A leading "e" marks an error reply. It skips both the empty check and the signature
            // check, and still reaches the result handler with emptyResponse false.
            bool isErrResponse = reader.Json.StartsWith("e");
            if (!isErrResponse)
            {
                if (string.IsNullOrEmpty(reader.Json))
                {
                    emptyResponse = true;
                }

                // This also runs for an empty body. A mismatch throws before the result handler is
                // called.
                if (!reader.IsValid("RESPONSE_SIGNATURE_KEY_PLACEHOLDER", Request.SignatureSeed))
                {
                    throw new Exception("Invalid response signature");
                }
            }

            // The delegate is copied to a local so the null check and the call use the same
            // reference.
            var handler = _onResult;
            if (handler != null)
            {
                handler(Response.HttpCode, emptyResponse, Response.HttpContentType, Response.HttpCharset, Response.HttpData);
            }
        }
        
        protected override void OnHttpError(Exception e)
        {
            Log.Error("Http ERROR for RestoreResultCmd");

            var handler = _onError;
            if (handler != null)
            {
                handler(e);
            }
        }
    }
}
