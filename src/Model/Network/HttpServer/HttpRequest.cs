/*
 * Holds the URL, method, headers, optional body and log tag of one request and turns them into an
 * HttpWebRequest for HttpCmd, which sets ContentLength and writes HttpBody itself.
 */
namespace Assets.Model.Network.HttpServer
{
    using System.Net;
    using Utils;

    /// <summary>
    /// Базовый класс запроса
    /// </summary>
    public class HttpRequest
    {
        public string Url { get; protected set; }
        public string HttpMethod { get; protected set; }
        public WebHeaderCollection HttpHeaders { get; private set; }
        public byte[] HttpBody { get; private set; }
        
        public string Tag { get; protected set; }

        public HttpRequest(string url, string httpMethod, string tag)
        {
            Url = url;
            HttpMethod = httpMethod;
            HttpHeaders = new WebHeaderCollection();
            Tag = tag;
        }
        
        protected HttpRequest()
        {
            HttpHeaders = new WebHeaderCollection();
        }
        
        public HttpRequest UseHttpGet()
        {
            HttpMethod = "GET";
            return this;
        }

        protected void SetHttpBody(string data)
        {
            // The text is encoded as plain UTF-8 without compression; null clears the body, so
            // HttpCmd sends none.
            HttpBody = data == null ? null : StreamUtils.EncodeToBytes(data, StreamEncodingType.NoEncoding);
        }

        protected virtual void OnPreBuildWebRequest()
        {
        }

        public HttpWebRequest BuildWebRequest()
        {
            // Runs the subclass hook first so that values it sets are used below; each call
            // creates a new HttpWebRequest and copies every header into it.
            OnPreBuildWebRequest();
            var httpWebRequest = (HttpWebRequest)WebRequest.Create(Url);
            httpWebRequest.Method = HttpMethod;

            foreach (string headerName in HttpHeaders.AllKeys)
            {
                httpWebRequest.Headers.Add(headerName, HttpHeaders[headerName]);
            }

            return httpWebRequest;
        }
    }
}
