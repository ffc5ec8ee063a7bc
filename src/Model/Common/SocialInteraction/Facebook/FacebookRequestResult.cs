/*
 * Parsed result of a request dialog: the request id, the chosen recipient ids, and whether the
 * user cancelled.
 */
using System.Collections.Generic;
using Assets.Serialization;

namespace Assets.Model.Common.SocialInteraction.Facebook
{

    public class FacebookRequestResult
    {
        [Json("request")]
        public long RequestId;

        [Json("to")]
        public List<long> Recipients;

        [Json("cancelled")]
        public bool IsCancelled;

    }
}
