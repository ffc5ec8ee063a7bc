using System;
using System.Collections.Specialized;
using System.Web;

namespace Assets.Dependencies.Helpers
{
    /// <summary>
    /// Receives the URLs the game is opened with and splits their query strings.
    /// </summary>
    public static class UrlProcessing
    {
        /// <summary>
        /// On a phone the system sends each opening URL to the named object. This platform opens
        /// the game with no URL, so the callback is never called.
        /// </summary>
        public static void Init(string receiverObjectName, Action<string> onUrlReceived)
        {
        }

        /// <summary>
        /// The decoded query of the URL; empty when it has none.
        /// </summary>
        public static NameValueCollection ParseQueryString(string url)
        {
            var start = url == null ? -1 : url.IndexOf('?');
            return HttpUtility.ParseQueryString(start < 0 ? string.Empty : url.Substring(start + 1));
        }
    }
}
