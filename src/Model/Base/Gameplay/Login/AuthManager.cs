using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Common.Settings;
using Assets.Model.Gameplay.Login;
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Login
{
    /// <summary>
    /// The accounts this device has signed in with, grouped by cluster, the one signed in now and
    /// the cluster list of the auth server. Kept in the local settings, so the login screens know
    /// them before the next authentication.
    /// </summary>
    public class AuthManager
    {
        private static readonly Assets.Dependencies.Logging.ILog Log = Assets.Model.Common.Logging.LogManager.GetLogger(typeof(AuthManager));

        private const string StateKey = "AuthManager_State";

        private class State
        {
            [Json("c")] public List<GameCluster> Clusters;
            [Json("u")] public List<DeviceUser> Users = new List<DeviceUser>();
            [Json("i")] public long? CurrentUserId;
        }

        private readonly object _sync = new object();
        private State _state;

        /// <summary>
        /// The game-server form of a user id: 42 becomes "um42".
        /// </summary>
        public static string CreateSocialId(long userId)
        {
            return string.Format(GameServerCredentials.SocialIdFormat, userId);
        }

        #region Reading

        public List<GameCluster> GetClusters()
        {
            lock (_sync)
            {
                var clusters = Load().Clusters;
                return clusters == null ? null : new List<GameCluster>(clusters);
            }
        }

        public DeviceUser GetCurrent()
        {
            lock (_sync)
            {
                var state = Load();
                return state.CurrentUserId == null ? null : state.Users.FirstOrDefault(u => u.Credentials.Id == state.CurrentUserId.Value);
            }
        }

        /// <summary>
        /// The cluster of the signed-in account, else the one the stored credentials ask for.
        /// </summary>
        public int? GetCurrentClusterId()
        {
            var current = GetCurrent();
            if (current != null)
            {
                return current.Credentials.ClusterId;
            }

            var auth = AppModel.Settings.AuthServer;
            return auth != null && auth.Credentials != null ? auth.Credentials.ClusterId : null;
        }

        public bool HasState()
        {
            return GetCurrent() != null;
        }

        public int GetUsersCount()
        {
            return GetBlocks().Count;
        }

        public ClusterBlock GetFirstBlock()
        {
            return GetBlocks().FirstOrDefault();
        }

        public List<int> GetUserClusterIds()
        {
            return GetBlocks().Select(block => block.Cluster.Id).ToList();
        }

        public DeviceUser GetDeviceUser(int clusterId)
        {
            var block = GetBlock(clusterId);
            return block == null ? null : block.GetUserByPriority();
        }

        public DeviceUser GetGuest(int clusterId)
        {
            var block = GetBlock(clusterId);
            return block == null ? null : block.Guest;
        }

        public bool HasGuest(int clusterId)
        {
            return GetGuest(clusterId) != null;
        }

        /// <summary>
        /// One block for each cluster that has an account of this device, in cluster id order.
        /// </summary>
        public List<ClusterBlock> GetBlocks()
        {
            lock (_sync)
            {
                var state = Load();
                return state.Users
                    .GroupBy(user => user.Credentials.ClusterId)
                    .OrderBy(group => group.Key)
                    .Select(group => new ClusterBlock
                    {
                        Cluster = (state.Clusters == null ? null : state.Clusters.FirstOrDefault(c => c.Id == group.Key))
                            ?? new GameCluster {Id = group.Key},
                        Guest = group.FirstOrDefault(user => user.IsGuest),
                        NonGuest = group.FirstOrDefault(user => !user.IsGuest)
                    })
                    .ToList();
            }
        }

        private ClusterBlock GetBlock(int clusterId)
        {
            return GetBlocks().FirstOrDefault(block => block.Cluster.Id == clusterId);
        }

        #endregion

        #region Changes

        /// <summary>
        /// After a full authentication: the clusters, and the signed-in account with what the
        /// server, the stored credentials and the Viber login sent with it tell of it.
        /// </summary>
        public void Update(AuthenticateCmd.Output dto, AuthServerUserCredentials credentials, ViberCredentials viberCredentials)
        {
            lock (_sync)
            {
                var state = Load();
                if (dto.Clusters != null)
                {
                    state.Clusters = dto.Clusters;
                }

                var user = state.Users.FirstOrDefault(u => u.Credentials.Id == dto.SocialId)
                    ?? new DeviceUser {Credentials = new DeviceUser.UserCredentials {Id = dto.SocialId}};
                user.Credentials.ClusterId = dto.CurrentClusterId;
                // Only the e-mail is kept here; the password stays with the stored credentials.
                user.GlobalCredentials = credentials == null || credentials.IsGuest ? null : new GlobalAuthCredentials(credentials.Email, null);
                if (!string.IsNullOrEmpty(dto.FacebookUserId))
                {
                    user.FacebookCredentials = new FacebookCredentials {UserId = dto.FacebookUserId};
                }
                if (viberCredentials != null)
                {
                    user.ViberCredentials = new ViberCredentials {UserId = viberCredentials.UserId};
                }

                Put(state, user);
                state.CurrentUserId = dto.SocialId;
            }
            Save();
        }

        public void UpdateClusters(List<GameCluster> clusters)
        {
            if (clusters == null)
            {
                return;
            }

            lock (_sync)
            {
                Load().Clusters = clusters;
            }
            Save();
        }

        /// <summary>
        /// Binds a sign-in service to the signed-in account (the change is made by the caller);
        /// does nothing when no one is signed in.
        /// </summary>
        public void UpdateCurrent(Action<DeviceUser> change)
        {
            lock (_sync)
            {
                var state = Load();
                var user = state.CurrentUserId == null ? null : state.Users.FirstOrDefault(u => u.Credentials.Id == state.CurrentUserId.Value);
                if (user == null)
                {
                    return;
                }

                change(user);
                Put(state, user);
            }
            Save();
        }

        /// <summary>
        /// The account stays known to this device, but no one is signed in.
        /// </summary>
        public void Logoff()
        {
            lock (_sync)
            {
                Load().CurrentUserId = null;
            }
            Save();
        }

        /// <summary>
        /// A cluster keeps one guest and one bound account: the new record replaces the one of
        /// its kind there, and any older record of the same account.
        /// </summary>
        private static void Put(State state, DeviceUser user)
        {
            state.Users.RemoveAll(u => u == user || u.Credentials.Id == user.Credentials.Id ||
                (u.Credentials.ClusterId == user.Credentials.ClusterId && u.IsGuest == user.IsGuest));
            state.Users.Add(user);
        }

        #endregion

        #region Storage

        private State Load()
        {
            if (_state != null)
            {
                return _state;
            }

            try
            {
                var data = AppModel.Settings.Local.GetString(StateKey);
                _state = string.IsNullOrEmpty(data) ? null : data.FromJsonStr<State>();
            }
            catch (Exception e)
            {
                Log.Error("Failed to load the device accounts; they are reset", e);
                _state = null;
            }

            _state = _state ?? new State();
            _state.Users = _state.Users ?? new List<DeviceUser>();
            _state.Users.RemoveAll(u => u == null || u.Credentials == null);
            return _state;
        }

        private void Save()
        {
            string data;
            lock (_sync)
            {
                data = Load().ToJsonStr();
            }

            AppModel.MainThread.DispatchOrEnqueue("Save device accounts", () =>
            {
                AppModel.Settings.Local.SetString(StateKey, data);
                AppModel.Settings.Local.Save();
            });
        }

        #endregion
    }
}
