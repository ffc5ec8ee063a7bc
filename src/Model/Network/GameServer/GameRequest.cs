/*
 * Builds signed HTTP requests to the game server. A request starts as a POST to the current
 * segment URL, with its JSON set either by the constructor or by OnSending. Just before the web
 * request is built, OnPreBuildWebRequest runs OnSending once. It then adds the credentials and a
 * signature, as headers with a JSON body for POST or as query parameters for GET. The signature
 * seed is kept so the reply signature can be checked against it.
 */
using System.Text;
using Assets.Model.Common.Settings;
using Assets.Model.Network.GameServer.Utils;
using Assets.Model.Network.HttpServer;
using Assets.Serialization;

namespace Assets.Model.Network.GameServer
{
    public class GameRequest<TDto> : GameRequest
    {
        /// <summary>
        /// The DTO is serialized here, so later changes to the dto object do not reach Json.
        /// </summary>
        public GameRequest(string method, TDto dto)
            : base(method)
        {
            Dto = dto;
            Json = JsonC.ToJsonStr(dto);
        }

        /// <summary>
        /// Used by subclasses that set Dto and Json themselves in OnSending, as AllianceRequest
        /// does.
        /// </summary>
        protected GameRequest(string method)
            : base(method)
        {
        }

        public TDto Dto { get; protected set; }
    }

    public class GameRequest : HttpRequest
    {
        private bool _built;

        public GameRequest(string method)
        {
            // Defaults to the current segment; SetAddress or SetSegment can override it before the
            // build. Before the first authentication there is no segment yet (see SetCluster).
            var segments = AppModel.Settings.GameServer.Segments;
            Url = segments != null ? segments.CurrentUrl : null;
            HttpMethod = "POST";
            Tag = method;
            // Tag and ServerMethod start out equal: Tag names the command in logs and error
            // messages, and ServerMethod is sent to the server.
            ServerMethod = method;
        }

        public string ServerMethod { get; protected set; }

        public string Json { get; protected set; }

        public bool SignatureVerificationOnResponseDisabled { get; private set; }

        public string SignatureSeed { get; private set; }

        public GameRequest SetAddress(string address)
        {
            // Must be called before the build, because InitGet appends the query string to
            // whatever Url holds at that point.
            Url = ServerSegmentSettings.AddressToUrl(address);
            return this;
        }

        public GameRequest SetSegment(int segmentId)
        {
            // Looks the segment up by id in the segment settings and replaces the default
            // current-segment URL.
            Url = AppModel.Settings.GameServer.Segments[segmentId];
            return this;
        }

        public GameRequest IgnoreResponseSignature()
        {
            SignatureVerificationOnResponseDisabled = true;
            return this;
        }

        protected virtual void OnSending()
        {
        }

        protected sealed override void OnPreBuildWebRequest()
        {
            // Runs on every call, even when the request has already been built.
            AppModel.Debug.CommandProcess();

            // Later calls return here, so OnSending and the header additions happen only once, and
            // InitGet never appends a second query string to Url.
            if (_built)
                return;

            OnSending();

            if (HttpMethod == "POST")
            {
                InitPost();
            }
            else
            {
                InitGet();
            }

            _built = true;
        }

        private void InitPost()
        {
            GameServerSettings gameServerSettings = AppModel.Settings.GameServer;
            GameServerCredentials credentials = gameServerSettings.Credentials;

            HttpHeaders.Add("client-ver", credentials.ClientVersion);
            HttpHeaders.Add("server-method", ServerMethod);
            HttpHeaders.Add("locale-name", credentials.Locale);

            // The seed is the method name followed by the user id and then the auth key, each only
            // when non-empty. The session id and auth seed are sent but are not part of the seed.
            // Example: method "getUser" with user id "42" and no auth key gives the seed
            // "getUser42".
            var seedSb = new StringBuilder(ServerMethod);
            if (!string.IsNullOrEmpty(credentials.SessionId))
            {
                HttpHeaders.Add("signin-session", credentials.SessionId);
            }
            if (!string.IsNullOrEmpty(credentials.UserSocialId))
            {
                HttpHeaders.Add("signin-userId", credentials.UserSocialId);
                seedSb.Append(credentials.UserSocialId);
            }
            if (!string.IsNullOrEmpty(credentials.AuthKey))
            {
                HttpHeaders.Add("signin-authKey", credentials.AuthKey);
                seedSb.Append(credentials.AuthKey);
            }
            if (!string.IsNullOrEmpty(credentials.AuthSeed))
            {
                HttpHeaders.Add("signin-authSeed", credentials.AuthSeed);
            }
            // Kept on the request so GameResponse verifies the reply signature with this same
            // seed.
            SignatureSeed = seedSb.ToString();
            HttpHeaders.Add("sign-code", SignatureUtils.GenerateRequestSignature(Json, SignatureSeed));

            SetHttpBody(Json);
        }

        private void InitGet()
        {
            GameServerSettings gameServerSettings = AppModel.Settings.GameServer;
            GameServerCredentials credentials = gameServerSettings.Credentials;

            var urlSb = new StringBuilder()
                .Append("ver=").Append(credentials.ClientVersion)
                .Append("&method=").Append(ServerMethod)
                .Append("&locale=").Append(credentials.Locale);
            // The seed is built exactly as in InitPost, so both methods sign the same way.
            var seedSb = new StringBuilder(ServerMethod);

            if (!string.IsNullOrEmpty(credentials.UserSocialId))
            {
                urlSb.Append("&uid=").Append(credentials.UserSocialId);
                seedSb.Append(credentials.UserSocialId);
            }
            if (!string.IsNullOrEmpty(credentials.AuthKey))
            {
                urlSb.Append("&auth=").Append(credentials.AuthKey);
                seedSb.Append(credentials.AuthKey);
            }
            if (!string.IsNullOrEmpty(credentials.AuthSeed))
            {
                urlSb.Append("&seed=").Append(credentials.AuthSeed);
            }
            SignatureSeed = seedSb.ToString();
            // The signature covers the unescaped JSON, while the data parameter below carries it
            // escaped.
            urlSb.Append("&sign=").Append(SignatureUtils.GenerateRequestSignature(Json, SignatureSeed));

            if (!string.IsNullOrEmpty(Json))
            {
                urlSb.Append("&data=").Append(System.Uri.EscapeDataString(Json));
            }

            // Url is expected to have no query string yet, since "?" is added unconditionally.
            Url = Url + "?" + urlSb;
        }
    }
}
