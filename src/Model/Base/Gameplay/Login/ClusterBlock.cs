using Assets.Model.Common.Settings;

namespace Assets.Model.Base.Gameplay.Login
{
    /// <summary>
    /// The accounts of this device on one cluster: at most one guest and one bound account.
    /// </summary>
    public class ClusterBlock
    {
        public GameCluster Cluster;
        public DeviceUser Guest;
        public DeviceUser NonGuest;

        /// <summary>
        /// The bound account comes before the guest.
        /// </summary>
        public DeviceUser GetUserByPriority()
        {
            return NonGuest ?? Guest;
        }
    }
}
