// Stand-in for the older Facebook SDK for Unity (6.x, namespace Facebook): nobody is ever logged in.
using System;
using System.Collections.Generic;

namespace Facebook
{
    public delegate void FacebookDelegate(FBResult result);

    public enum HttpMethod
    {
        GET,
        POST,
        DELETE
    }

    public enum OGActionType
    {
        Send
    }

    public class FBResult
    {
        public FBResult(string text, string error)
        {
            Text = text;
            Error = error;
        }

        public string Text { get; private set; }
        public string Error { get; private set; }
    }

    public static class FB
    {
        private const string NotLoggedIn = "Not logged in";

        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn
        {
            get { return false; }
        }

        public static string UserId
        {
            get { return string.Empty; }
        }

        public static string AccessToken
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Calls onInitComplete before returning; the SDK calls it later, once loaded.
        /// </summary>
        public static void Init(Action onInitComplete)
        {
            IsInitialized = true;
            if (onInitComplete != null)
                onInitComplete();
        }

        /// <summary>
        /// The login dialog is closed at once: no error, and still not logged in.
        /// </summary>
        public static void Login(string scope, FacebookDelegate callback)
        {
            Answer(callback, new FBResult(null, null));
        }

        public static void Logout()
        {
        }

        public static void API(string query, HttpMethod method, FacebookDelegate callback, Dictionary<string, string> formData = null)
        {
            Answer(callback, new FBResult(null, NotLoggedIn));
        }

        public static void AppRequest(string message, string[] to, List<object> filters, string[] excludeIds,
            int? maxRecipients, string data, string title, FacebookDelegate callback)
        {
            Answer(callback, new FBResult(null, NotLoggedIn));
        }

        public static void AppRequest(string message, OGActionType actionType, string objectId, string[] to,
            string data, string title, FacebookDelegate callback)
        {
            Answer(callback, new FBResult(null, NotLoggedIn));
        }

        /// <summary>
        /// Callbacks run before the call returns, not on a later frame as in the SDK.
        /// </summary>
        private static void Answer(FacebookDelegate callback, FBResult result)
        {
            if (callback != null)
                callback(result);
        }
    }
}
