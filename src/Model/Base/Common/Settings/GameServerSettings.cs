/*
 * Gathers the game server connection settings: the chosen cluster, credentials, segment URLs, and
 * refresh and content values. The constructor seeds the credentials with client version and
 * locale. The authentication update picks the current cluster and a random segment. The sign-in
 * update replaces the segments with the server-given list and segment id, sets the other values
 * and starts HTTP failover from the same DTO. Whichever update runs last decides the current
 * segment.
 */
namespace Assets.Model.Base.Common.Settings
{
    using System;
    using System.Linq;
    using Assets.Model.Base.Gameplay.Login;
    using Assets.Model.Base.Network.HttpServer.Failover;

    public class GameServerSettings
    {
        public GameCluster Cluster;
        public GameServerCredentials Credentials;
        public ServerSegmentSettings Segments;
        public bool AutoRefreshEnabled;
        public int UserRefreshTimeoutSec;

        public GameServerSettings(string clientVersion, string locale)
        {
            this.Credentials = new GameServerCredentials
            {
                ClientVersion = clientVersion,
                Locale = locale
            };
        }

        public int GameId { get; private set; }

        public string ClusterGroup { get; private set; }

        public string ContentUrl { get; private set; }

        public string ContentAddress
        {
            set { this.ContentUrl = "http://" + value; }
        }

        public void Update(SignInResultDto dto)
        {
            this.Credentials.Update(dto);
            this.Segments = new ServerSegmentSettings(dto.ServerAddresses, dto.SegmentId);
            this.GameId = dto.GameId;
            this.ClusterGroup = dto.ClusterGroup;
            this.AutoRefreshEnabled = dto.AutoRefreshEnabled;
            // Integer division truncates to whole seconds, so 2500 ms becomes 2.
            this.UserRefreshTimeoutSec = (int)(dto.RefreshTimeoutMs / 1000L);
            this.ContentAddress = dto.ContentAddress;
            var settings = FailoverSettings.Create(dto);
            HttpFailoverByGameServer.Initalize(settings);
        }

        public void Update(AuthenticateCmd.Output dto)
        {
            var clusters = AppModel.Auth.GetClusters();
            var clusterId = AppModel.Auth.GetCurrentClusterId();
            // A null current cluster id matches no cluster, so a missing id and an unknown id both
            // lead to the exception below.
            this.Cluster = clusters.FirstOrDefault(cluster => (cluster.Id == clusterId) && clusterId.HasValue);
            if (this.Cluster == null)
            {
                throw new NullReferenceException("Cant find currnet cluster data in AuthenticateCmd result");
            }

            this.Credentials.Update(dto);
            // The segment index is drawn uniformly from 0 to count minus one.
            this.Segments = new ServerSegmentSettings(
                this.Cluster.SegmentAddresses,
                new Random().Next(this.Cluster.SegmentAddresses.Count));
        }
    }
}
