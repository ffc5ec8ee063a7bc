// Stand-in for the Facebook SDK for Unity (7.x, namespace Facebook.Unity): nobody is ever logged in.
using System;
using System.Collections.Generic;

namespace Facebook.Unity
{
    public delegate void FacebookDelegate<T>(T result);

    /// <summary>
    /// Only GET here; the SDK's enum also has POST and DELETE.
    /// </summary>
    public enum HttpMethod
    {
        GET
    }

    public interface IResult
    {
        string Error { get; }
        string RawResult { get; }
        bool Cancelled { get; }
    }

    public interface ILoginResult : IResult
    {
    }

    public interface IGraphResult : IResult
    {
    }

    public interface IAppLinkResult : IResult
    {
    }

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; private set; }

        public string UserId { get; private set; }
    }

    public static class FB
    {
        private const string NotLoggedIn = "Not logged in";

        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn
        {
            get { return false; }
        }

        /// <summary>
        /// onInitComplete runs before Init returns, unlike the SDK, which calls it once loaded.
        /// </summary>
        public static void Init(Action onInitComplete, Action<bool> onHideUnity = null, string authResponse = null)
        {
            IsInitialized = true;
            if (onInitComplete != null)
                onInitComplete();
        }

        /// <summary>
        /// The login dialog is closed at once: cancelled, and still not logged in.
        /// </summary>
        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            Answer(callback, new Result(null, true));
        }

        public static void LogInWithPublishPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            Answer(callback, new Result(null, true));
        }

        public static void LogOut()
        {
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback, IDictionary<string, string> formData = null)
        {
            Answer(callback, new Result(NotLoggedIn, false));
        }

        public static class Mobile
        {
            /// <summary>
            /// The game was not opened from an app link.
            /// </summary>
            public static void FetchDeferredAppLinkData(FacebookDelegate<IAppLinkResult> callback)
            {
                Answer(callback, new Result(null, false));
            }
        }

        private static void Answer<T>(FacebookDelegate<T> callback, T result)
        {
            if (callback != null)
                callback(result);
        }

        private class Result : ILoginResult, IGraphResult, IAppLinkResult
        {
            public Result(string error, bool cancelled)
            {
                Error = error;
                Cancelled = cancelled;
            }

            public string Error { get; private set; }
            public string RawResult { get { return null; } }
            public bool Cancelled { get; private set; }
        }
    }
}
