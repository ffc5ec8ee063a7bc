using Assets.Model.Gameplay.Login;
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Login
{
    /// <summary>
    /// A game account this device has signed in with, and the sign-in services bound to it. A
    /// guest has none bound.
    /// </summary>
    public class DeviceUser
    {
        public class UserCredentials
        {
            [Json("i")] public long Id;
            [Json("c")] public int ClusterId;
        }

        [Json("u")] public UserCredentials Credentials;
        [Json("g")] public GlobalAuthCredentials GlobalCredentials;
        [Json("f")] public FacebookCredentials FacebookCredentials;
        [Json("v")] public ViberCredentials ViberCredentials;

        public bool IsGuest
        {
            get { return GlobalCredentials == null && FacebookCredentials == null && ViberCredentials == null; }
        }
    }
}
