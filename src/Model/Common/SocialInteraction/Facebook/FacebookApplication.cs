/*
 * Maps the id, name and namespace of a Facebook application from JSON.
 */
using Assets.Serialization;

namespace Assets.Model.Common.SocialInteraction.Facebook
{
    public class FacebookApplication
    {
        [Json("id")]
        public long Id;

        [Json("name")]
        public string Name;

        [Json("namespace")]
        public string Namespace;
    }
}
