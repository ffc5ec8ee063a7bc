namespace Assets.Model.Network.HttpServer
{
    using System.Net;
    using Caching;
    using System;
    using Utils;

    /// <summary>
    /// Базовый класс ответа
    /// </summary>
    public class HttpResponse
    {
        public HttpResponse()
        {
        }

        /// <summary>
        /// Код возврата HTTP
        /// </summary>
        public HttpStatusCode HttpCode { get; private set; }

        /// <summary>
        /// Полученные данные в бинарном виде
        /// </summary>
        public byte[] HttpData { get; private set; }

        /// <summary>
        /// Тип данных 
        /// </summary>
        public string HttpContentType { get; private set; }

        /// <summary>
        /// Кодировка ответа сервера
        /// </summary>
        public string HttpCharset { get; private set; }

        /// <summary>
        /// Данные, декодированные в строку. Заполняются только для text/html
        /// </summary>
        public string HttpDataText { get; private set; }

        /// <summary>
        /// Mark the instance as the one retrieved from cache
        /// </summary>
        public HttpCacheItem HttpCacheItem { get; set; }

        /// <summary>
        /// Исключение, если запрос не увенчался успехом
        /// </summary>
        public Exception Exception { get; private set; }
        
        /// <summary>
        /// Данные ответа - cached
        /// </summary>
        /// <param name="data">Данные ответа</param>
        public void InitHttpOnOkFromCache(HttpCacheItem cacheItem, byte[] data)
        {
            // Cached replies are always reported as 200 with the metadata saved at write time.
            HttpCode = HttpStatusCode.OK;
            HttpData = data;
            HttpContentType = cacheItem.ContentType;
            HttpCharset = cacheItem.Charset;
            HttpDataText = StreamUtils.TryDecodeBytesToString(HttpData, HttpContentType, HttpCharset);
            HttpCacheItem = cacheItem;
        }

        /// <summary>
        /// Данные ответа
        /// </summary>
        /// <param name="code">Код возврата HTTP</param>
        /// <param name="contentType">Тип данных</param>
        /// <param name="characterSet">Кодировка ответа сервера</param>
        /// <param name="data">Данные ответа</param>
        public void InitHttpOnOk(HttpStatusCode code, string contentType, string characterSet, byte[] data)
        {
            HttpCode = code;
            HttpData = data;

            // With no body, the content type, charset and text keep their previous values.
            if (HttpData == null)
            {
                return;
            }

            // Trimming parameters
            string type = contentType;

            if (!string.IsNullOrEmpty(type))
            {
                // Parameters are dropped, so "text/html; charset=utf-8" becomes "text/html".
                type = type.Split(';')[0];
            }

            if (string.IsNullOrEmpty(characterSet))
            {
                // This falls back to parsing the header. It needs a non-null contentType whenever
                // characterSet is empty.
                var i = contentType.IndexOf(@"charset=", StringComparison.InvariantCulture);

                if (i >= 0)
                {
                    // 8 is the length of "charset=". In "text/html; charset=utf-8" the value
                    // starts right after it and ends at a space, quote, semicolon or the string
                    // end, giving "utf-8".
                    i += 8;
                    var j = contentType.IndexOfAny(new[] { ' ', '"', ';' }, i);
                    characterSet = j > 0 ?
                        contentType.Substring(i, j - i) :
                        contentType.Substring(i);
                }
            }

            HttpContentType = type;
            HttpCharset = characterSet;
            HttpDataText = StreamUtils.TryDecodeBytesToString(HttpData, HttpContentType, HttpCharset);
        }
        
        public void InitHttpOnError(Exception e)
        {
            // Zero means no HTTP response was received, for example on a connect failure or
            // timeout.
            HttpStatusCode statusCode = (HttpStatusCode)0;

            WebException webException = e as WebException;
            if (webException != null)
            {
                HttpWebResponse response = webException.Response as HttpWebResponse;
                if (response != null)
                {
                    statusCode = response.StatusCode;
                }
            }

            HttpCode = statusCode;
            Exception = e;
        }
    }
}
