#if WEB_IN_BUILD
using System.Collections.Generic;
using Assets.Model;
using Assets.Model.Base.Gameplay.Login;
using Assets.Model.Common.Settings;
using Assets.Model.Gameplay.Login;
using Xunit;

namespace Assets.Tests
{
    [Collection("Start")]
    public class AuthTests
    {
        private readonly StartFixture _start;

        public AuthTests(StartFixture start)
        {
            _start = start;
        }

        /// <summary>
        /// The authentication records the signed-in account as this device's account (its guest,
        /// or its registered one) on the cluster it signed in to.
        /// </summary>
        [Fact]
        public void SignInRecordsTheAccountOfThisDevice()
        {
            _start.OnMainThread(() =>
            {
                var current = AppModel.Auth.GetCurrent();
                Assert.NotNull(current);
                Assert.Equal(AppModel.Settings.GameServer.Cluster.Id, AppModel.Auth.GetCurrentClusterId());
                Assert.Equal(AppModel.Settings.GameServer.Credentials.UserSocialId, AuthManager.CreateSocialId(current.Credentials.Id));
                int cluster = current.Credentials.ClusterId;
                Assert.Same(current, current.IsGuest ? AppModel.Auth.GetGuest(cluster) : AppModel.Auth.GetDeviceUser(cluster));
            });
        }

        private static AuthenticateCmd.Output Authenticated(long socialId, int clusterId, string facebookUserId = null)
        {
            return new AuthenticateCmd.Output
            {
                SocialId = socialId,
                CurrentClusterId = clusterId,
                FacebookUserId = facebookUserId,
                Clusters = new List<GameCluster> {new GameCluster {Id = 9001}, new GameCluster {Id = 9002}}
            };
        }

        [Fact]
        public void DeviceAccountsKeepOneGuestAndOneBoundAccountPerClusterAndOutliveLogoff()
        {
            _start.OnMainThread(CheckDeviceAccountRules);
        }

        private static void CheckDeviceAccountRules()
        {
            var auth = new AuthManager();
            var guestCredentials = new AuthServerUserCredentials();

            auth.Update(Authenticated(90011, 9001), guestCredentials, null);
            Assert.True(auth.HasGuest(9001));
            Assert.False(auth.HasGuest(9002));
            Assert.Equal(9001, auth.GetCurrentClusterId());

            // A Facebook-bound account on the same cluster comes before the guest.
            auth.Update(Authenticated(90012, 9001, "fb-1"), guestCredentials, null);
            Assert.Equal(90012, auth.GetDeviceUser(9001).Credentials.Id);
            Assert.Equal(90011, auth.GetGuest(9001).Credentials.Id);
            Assert.Equal("fb-1", auth.GetCurrent().FacebookCredentials.UserId);

            // A new guest replaces the old guest of that cluster only.
            auth.Update(Authenticated(90013, 9001), guestCredentials, null);
            Assert.Equal(90013, auth.GetGuest(9001).Credentials.Id);
            Assert.Equal(90012, auth.GetDeviceUser(9001).Credentials.Id);

            // After logoff nobody is signed in and nothing is bound, but the accounts stay known.
            auth.Logoff();
            Assert.False(auth.HasState());
            auth.UpdateCurrent(user => user.GlobalCredentials = new GlobalAuthCredentials("a@b.c", null));
            Assert.Null(auth.GetDeviceUser(9001).GlobalCredentials);
            Assert.Contains(9001, auth.GetUserClusterIds());
            Assert.Equal("um42", AuthManager.CreateSocialId(42));
        }
    }
}
#endif
