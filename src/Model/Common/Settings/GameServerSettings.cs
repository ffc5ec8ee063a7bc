/*
 * Describes game clusters and keeps the connection state for the chosen one. GameServerSettings
 * starts with credentials holding the client version and locale. It is then refreshed either from
 * an authentication result, which picks the current cluster and a random segment of it, or from a
 * sign-in result, which sets the segment list, game id, refresh and content settings. Both updates
 * reuse the same Credentials object.
 */
using System;
using System.Linq;
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay.Login;
using Assets.Serialization;

namespace Assets.Model.Common.Settings
{
    public class GameCluster
    {
        [Json("i")] public int Id;
        [Json("c")] public string Locale;
        [Json("s")] public System.Collections.Generic.List<string> SegmentAddresses;
        [Json("d")] public ClusterDetails Details;

        public class ClusterDetails
        {
            [Json("p")] public int Population;
            [Json("l")] public string Locale;
            [Json("n")] public string Name;
        }
    }

    public static class ClusterDetailsExtentions
    {
        /// <summary>
        /// Null details, and any population other than 0, 1 or 2, give an empty string.
        /// </summary>
        public static string GetLocalizedPopulation(this GameCluster.ClusterDetails details)
        {
            if (details == null)
            {
                return String.Empty;
            }

            switch (details.Population)
            {
                case 0:
                    return Localizer.Instance.Localize("forms-settings-serverSelection-serverPopulation-low");
                case 1:
                    return Localizer.Instance.Localize("forms-settings-serverSelection-serverPopulation-medium");
                case 2:
                    return Localizer.Instance.Localize("forms-settings-serverSelection-serverPopulation-height");
                default:
                    return String.Empty;
            }
        }
    }

    public class GameServerSettings
    {
        public GameCluster Cluster;
        public GameServerCredentials Credentials;
        public ServerSegmentSettings Segments;
        public int GameId { get; private set; }
        public string ClusterGroup { get; private set; }
        public string ContentUrl { get; private set; }

        public string ContentAddress
        {
            set { ContentUrl = "http://" + value; }
        }

        public bool AutoRefreshEnabled;
        public int UserRefreshTimeoutSec;

        public GameServerSettings(string clientVersion, string locale)
        {
            Credentials = new GameServerCredentials
            {
                ClientVersion = clientVersion,
                Locale = locale
            };
        }

        public void Update(SignInResultDto dto)
        {
            Credentials.Update(dto);
            Segments = new ServerSegmentSettings(dto.ServerAddresses, dto.SegmentId);
            GameId = dto.GameId;
            ClusterGroup = dto.ClusterGroup;
            AutoRefreshEnabled = dto.AutoRefreshEnabled;
            // Milliseconds to whole seconds, truncated: 2500 becomes 2 and anything under 1000
            // becomes 0.
            UserRefreshTimeoutSec = (int) (dto.RefreshTimeoutMs/1000);
            ContentAddress = dto.ContentAddress;
        }

        public void Update(AuthenticateCmd.Output dto)
        {
            Cluster = dto.Clusters.FirstOrDefault(cluster => cluster.Id == dto.CurrentClusterId);

            // A current cluster id absent from the list is reported as a NullReferenceException
            // with this message.
            if (Cluster == null)
                throw new NullReferenceException("Cant find currnet cluster data in AuthenticateCmd result");

            Credentials.Update(dto);
            // Next(Count) gives an index from 0 to Count-1, e.g. 0, 1 or 2 for three addresses; an
            // empty list gives 0.
            Segments = new ServerSegmentSettings(Cluster.SegmentAddresses, new Random().Next(Cluster.SegmentAddresses.Count));
        }
    }
}
