using Assets.Model.Gameplay.Login;

namespace Assets.Model.Base.Gameplay.Login
{
    /// <summary>
    /// The account a login was asked for: a cluster, a new guest on it, or the credentials of one
    /// sign-in service.
    /// </summary>
    public class ExplicitLoginData
    {
        public int? ClusterId;
        public bool NewGuest;
        public GlobalAuthCredentials GlobalCredentials;
        public FacebookCredentials FacebookCredentials;
        public ViberCredentials ViberCredentials;
    }
}
