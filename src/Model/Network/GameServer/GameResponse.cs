/*
 * Turns a game-server HTTP reply into either a fault or a parsed DTO. InitJsonOnOk reads the body:
 * a leading "e" marks a fault, and the rest of the body is parsed into FaultDto. Otherwise a
 * trailing signature is checked with the request's seed and stripped off, then OnJsonOk parses the
 * remaining JSON into the typed Dto. Transport errors go through InitJsonOnError, which wraps the
 * exception in a FaultDto.
 */
using System;
using System.Reflection;
using Assets.Model.Common.Logging;
using Assets.Dependencies.Logging;
using Assets.Model.Network.GameServer.Dto;
using Assets.Model.Network.GameServer.Utils;
using Assets.Model.Network.HttpServer;
using Assets.Serialization;

namespace Assets.Model.Network.GameServer
{
    public class GameResponse<TDto> : GameResponse
    {
        public TDto Dto { get; private set; }

        /// <summary>
        /// Sets the DTO directly, bypassing JSON parsing and signature checks.
        /// </summary>
        public void InitFromCache(TDto dto)
        {
            Dto = dto;
        }

        protected override void OnJsonOk()
        {
            Dto = ParseJson<TDto>();
        }

        /// <summary>
        /// T may be a subtype of TDto, such as a generic DTO with a payload, and Dto then holds
        /// that instance as TDto.
        /// </summary>
        protected T ParseJson<T>() where T : TDto
        {
            try
            {
                var dto = JsonC.FromJsonStr<T>(Json);
                Dto = dto;
                return dto;
            }
            catch (Exception e)
            {
                // At most the first 64 characters of the body are logged. The exception is then
                // rethrown wrapped, so the failure reaches the caller of InitJsonOnOk.
                var json = Json != null ? (Json.Length < 64 ? Json : Json.Substring(0, 64) + "...") : null;
                string logMessage = string.Format("Failed to parse Response JSON to {0}: {1}", typeof (T).FullName, json);
                Log.Warn(logMessage, e);
                string message = string.Format("Failed to parse Response JSON to {0}", typeof (T).FullName);
                throw new Exception(message, e);
            }
        }
    }

    public class GameResponse : HttpResponse
    {
        protected static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        public string Json { get; private set; }

        public FaultDto FaultDto { get; private set; }

        protected virtual void OnJsonOk()
        {
        }

        protected virtual void OnJsonError(GameRequest request)
        {
        }

        public bool InitJsonOnOk(GameRequest request)
        {
            string json = HttpDataText;
            if (json == null)
            {
                throw new Exception("Response JSON is null");
            }

            #region GameResponse-FaultDto

            // Fault replies are not signature-checked; returning false sends the command down its
            // error path.
            if (json.StartsWith("e"))
            {
                Json = json.Substring(1);
                FaultDto = JsonC.FromJsonStr<FaultDto>(Json);
                OnJsonError(request);
                return false;
            }

            #endregion

            if (!request.SignatureVerificationOnResponseDisabled)
            {
                // The signature is whatever follows the last "!", but only if that "!" comes after
                // the last "}". Example: {"a":1}!abc gives signature abc and JSON {"a":1}, while
                // {"a":"x!"} has no signature and is rejected.
                int signatureMarkIndex = json.LastIndexOf("!", StringComparison.Ordinal);
                int brace = json.LastIndexOf("}", StringComparison.Ordinal);

                string signature;
                string originalJson;
                if (signatureMarkIndex > brace)
                {
                    signature = json.Substring(signatureMarkIndex + 1);
                    originalJson = json.Substring(0, signatureMarkIndex);
                }
                else
                {
                    signature = string.Empty;
                    originalJson = json;
                }

                if (string.IsNullOrEmpty(signature) || !SignatureUtils.ValidateResponseSignature(originalJson,
                                                                                                 request.SignatureSeed,
                                                                                                 signature))
                {
                    // A missing or wrong signature throws instead of returning false.
                    throw new Exception("Invalid response signature");
                }
                json = originalJson;
            }

            Json = json;
            OnJsonOk();
            return true;
        }

        public void InitJsonOnError(GameRequest request, Exception e)
        {
            FaultDto = new FaultDto(e);
            OnJsonError(request);
        }
    }
}
