/*
 * Asks the auth server for the social ids that belong to a set of Facebook ids. The resulting
 * dictionary is handed to AppModel.Social.Facebook.Notes.UpdateSocialIds.
 */
using System;
using System.Collections.Generic;
using Assets.Build;
using Assets.Model.Network.AuthServer;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Login
{
    public class GetFacebookUsersCmd : AuthCmd<GetFacebookUsersCmd.Input, GetFacebookUsersCmd.Output>
    {
        /// <summary>
        /// fbUsers must be non-null; it is copied into an array for the request.
        /// </summary>
        public GetFacebookUsersCmd(List<long> fbUsers)
        {
            var dto = new Input
                          {
                              AppId = BuildSettings.ApplicationId,
                              FacebookIds = fbUsers.ToArray()
                          };
            Init("GetSocialIdsForFacebookIds", dto);
        }

        protected override void OnOk()
        {
            // A missing response or map leaves the notes untouched.
            if (Response.Dto != null && Response.Dto.FacebookIdToSocialId != null) {
                AppModel.Social.Facebook.Notes.UpdateSocialIds(Response.Dto.FacebookIdToSocialId);
            }
        }

        public class Input
        {
            [Json("a")] 
            public int AppId;
            [Json("f")]
            public long[] FacebookIds;
        }

        public class Output
        {
            [Json("f")]
            public Dictionary<long, long> FacebookIdToSocialId;
        }
    }
}
