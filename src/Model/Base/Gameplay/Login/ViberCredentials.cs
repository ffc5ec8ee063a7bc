using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Login
{
    /// <summary>
    /// The Viber account a game account is bound to, sent like FacebookCredentials.
    /// </summary>
    public class ViberCredentials
    {
        [Json("i")] public string UserId;
        [Json("a")] public string AccessToken;
    }
}
