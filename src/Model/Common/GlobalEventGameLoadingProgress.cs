/*
 * A closed set of loading-stage markers. The private constructor blocks every other instance, so
 * the nine static fields below are the only values there can be. Callers tell them apart by
 * reference.
 */
namespace Assets.Model.Common
{
    public class GlobalEventGameLoadingProgress
    {
        /// <summary>
        /// Because no Equals override exists, two markers are equal only when they are the same
        /// field.
        /// </summary>
        private GlobalEventGameLoadingProgress(){}

        public static readonly GlobalEventGameLoadingProgress CheckCredentials = new GlobalEventGameLoadingProgress();
        public static readonly GlobalEventGameLoadingProgress Authenticating = new GlobalEventGameLoadingProgress();
        public static readonly GlobalEventGameLoadingProgress Authenticated = new GlobalEventGameLoadingProgress();
        public static readonly GlobalEventGameLoadingProgress BundlesLoading = new GlobalEventGameLoadingProgress();
        public static readonly GlobalEventGameLoadingProgress SingIn = new GlobalEventGameLoadingProgress();
        public static readonly GlobalEventGameLoadingProgress Redirecting = new GlobalEventGameLoadingProgress();
        public static readonly GlobalEventGameLoadingProgress ModelStarting = new GlobalEventGameLoadingProgress();
        public static readonly GlobalEventGameLoadingProgress ModelStarted = new GlobalEventGameLoadingProgress();
        public static readonly GlobalEventGameLoadingProgress MainSceneLoading = new GlobalEventGameLoadingProgress();
    }
}
