using System;
using System.Collections.Generic;
using Assets.Model.Common.Localization;
using Facebook;

namespace Assets.Model.Base.Common.SocialInteraction.Facebook.Sharing
{
    /// <summary>
    /// A post the player shares on Facebook: the permissions it needs and the action that posts
    /// it. Callback runs once the post is answered.
    /// </summary>
    public interface IShareAction
    {
        event Action Callback;
        IEnumerable<string> RequiredPermissions { get; }
        Action GetShareAction();
    }

    public static class ShareActionBuilder
    {
        public enum OGStoryType
        {
            PlaceInTournament
        }

        /// <summary>
        /// The story text is the localized "fbShare-" key of the story, formatted with args.
        /// </summary>
        public static IShareAction Build(OGStoryType type, object[] args)
        {
            return new FeedShareAction(Localizer.Instance.Localize("fbShare-" + type, args ?? new object[0]));
        }

        private class FeedShareAction : IShareAction
        {
            private static readonly Assets.Dependencies.Logging.ILog Log = Assets.Model.Common.Logging.LogManager.GetLogger(typeof(FeedShareAction));

            private readonly string _message;

            public FeedShareAction(string message)
            {
                _message = message;
            }

            public event Action Callback;

            public IEnumerable<string> RequiredPermissions
            {
                get { return new[] {"publish_actions"}; }
            }

            public Action GetShareAction()
            {
                return () => FB.API("/me/feed", HttpMethod.POST, result =>
                {
                    if (!string.IsNullOrEmpty(result.Error))
                    {
                        Log.WarnFormat("Share failed: {0}", result.Error);
                    }

                    if (Callback != null)
                    {
                        Callback();
                    }
                }, new Dictionary<string, string> {{"message", _message}});
            }
        }
    }
}
