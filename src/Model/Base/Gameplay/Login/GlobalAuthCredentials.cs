using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Login
{
    /// <summary>
    /// E-mail and password hash of a global (cross-game) account.
    /// </summary>
    public class GlobalAuthCredentials
    {
        [Json("e")] public string Email;
        [Json("p")] public string Password;

        public GlobalAuthCredentials()
        {
        }

        public GlobalAuthCredentials(string email, string password)
        {
            Email = email;
            Password = password;
        }
    }
}
