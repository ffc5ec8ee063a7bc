/*
 * Keeps the auth server URL, plus the cluster list and user credentials taken from each
 * authentication result.
 */
using System.Collections.Generic;
using Assets.Model.Gameplay.Login;
using Assets.Serialization;

namespace Assets.Model.Common.Settings
{
    public class AuthServerSettings
    {
        public readonly string AuthUrl;
        public List<GameCluster> Clusters;
        public AuthServerUserCredentials Credentials;

        public AuthServerSettings(string authUrl)
        {
            AuthUrl = authUrl;
        }

        public void Update(AuthenticateCmd.Output dto)
        {
            Clusters = dto.Clusters;

            // Credentials are created on first use and kept afterwards, so later results update
            // the same object.
            if (Credentials == null)
                Credentials = new AuthServerUserCredentials();

            Credentials.Update(dto);
        }
    }
}
