// A stand-in for the game's auth and game servers: HTTP on 127.0.0.1 in the wire format of src/Model/Network.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Assets.Model.Common.Errors;
using Assets.Model.Network.GameServer.Dto;
using Assets.Model.Network.GameServer.Utils;
using Assets.Serialization.Json2;

namespace GameServerStub
{
    /// <summary>
    /// One listener answers both servers on any path: the auth server's methods are told apart by
    /// the server-method header. Replies are text/html; game replies are signed after a '!'.
    /// </summary>
    public sealed class StubServer : IDisposable
    {
        public const int DefaultPort = 8480;
        public const string PortVariable = "GAME_SERVER_PORT";

        // The program keeps the response pre-seed private: it is read, not written again here.
        private static readonly string ResponseSignaturePreSeed = (string)typeof(SignatureUtils)
            .GetField("ResponseSignaturePreSeed", BindingFlags.NonPublic | BindingFlags.Static)
            .GetValue(null);

        private readonly HttpListener _listener = new HttpListener();
        private readonly GameMethods _methods;

        /// <summary>
        /// Port 0 takes a free port (for tests).
        /// </summary>
        public StubServer(int port = 0, string dataFile = null)
        {
            Port = port != 0 ? port : FreePort();
            _methods = new GameMethods(Address, ServerData.Load(dataFile ?? Path.Combine(AppContext.BaseDirectory, "ServerData.json")));
            _listener.Prefixes.Add("http://" + Address + "/");
        }

        public int Port { get; private set; }

        /// <summary>
        /// host:port, the form the program keeps segment addresses in.
        /// </summary>
        public string Address
        {
            get { return "127.0.0.1:" + Port; }
        }

        public string AuthUrl
        {
            get { return "http://" + Address + "/auth.ashx"; }
        }

        public GameMethods Methods
        {
            get { return _methods; }
        }

        /// <summary>
        /// --port N on the command line, else the GAME_SERVER_PORT variable, else DefaultPort.
        /// </summary>
        public static int PortFromSettings(string[] args)
        {
            int i = Array.IndexOf(args, "--port");
            string value = i >= 0 && i + 1 < args.Length ? args[i + 1] : Environment.GetEnvironmentVariable(PortVariable);
            int port;
            return int.TryParse(value, out port) ? port : DefaultPort;
        }

        public void Start()
        {
            _listener.Start();
            Task.Run(Listen);
        }

        public void Stop()
        {
            if (_listener.IsListening)
                _listener.Stop();
        }

        public void Dispose()
        {
            Stop();
            _listener.Close();
        }

        private async Task Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return; // stopped
                }

                _ = Task.Run(() => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            string method = request.Headers["server-method"] ?? string.Empty;
            string body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                body = reader.ReadToEnd();

            string reply;
            try
            {
                reply = GameMethods.IsAuthMethod(method)
                    ? _methods.Auth(method, body)
                    : Sign(_methods.Game(method, body, CheckSignature(request, method, body)), Seed(request, method));
            }
            catch (ServerFault fault)
            {
                reply = FaultReply(fault.Code, fault.Message);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("{0}: {1}", method, e);
                reply = FaultReply(ErrorCode.ServerUnknown, e.Message);
            }

            Console.WriteLine("{0} {1} -> {2}", method, body.Length > 160 ? body.Substring(0, 160) + "..." : body,
                reply.Length > 160 ? reply.Substring(0, 160) + "..." : reply);

            byte[] bytes = Encoding.UTF8.GetBytes(reply);
            var response = context.Response;
            response.StatusCode = 200;
            response.ContentType = "text/html; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.OutputStream.Close();
        }

        /// <summary>
        /// The seed the program signs with: the method, then the user id and auth key headers.
        /// </summary>
        private static string Seed(HttpListenerRequest request, string method)
        {
            return method + request.Headers["signin-userId"] + request.Headers["signin-authKey"];
        }

        /// <summary>
        /// Returns the caller's credentials once the sign-code matches the body.
        /// </summary>
        private static Credentials CheckSignature(HttpListenerRequest request, string method, string body)
        {
            if (request.Headers["sign-code"] != SignatureUtils.GenerateRequestSignature(body, Seed(request, method)))
                throw new ServerFault(ErrorCode.ServerUnknown, "Invalid request signature");

            return new Credentials
            {
                UserSocialId = request.Headers["signin-userId"],
                AuthKey = request.Headers["signin-authKey"],
                SessionId = request.Headers["signin-session"]
            };
        }

        private static string Sign(string json, string seed)
        {
            return json + "!" + SignatureUtils.GetMd5Hash(ResponseSignaturePreSeed + json + seed);
        }

        private static string FaultReply(ErrorCode code, string message)
        {
            return "e" + Json2.SerializeStr(new FaultDto { Code = (int)code, Message = message });
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }

    /// <summary>
    /// The game server's fault reply: e{"c":code,"m":message}.
    /// </summary>
    public sealed class ServerFault : Exception
    {
        public ServerFault(ErrorCode code, string message) : base(message)
        {
            Code = code;
        }

        public ErrorCode Code { get; private set; }
    }

    public sealed class Credentials
    {
        public string UserSocialId;
        public string AuthKey;
        public string SessionId;
    }
}
