namespace Assets.Model.Base.Gameplay.Login
{
    using Assets.Serialization;

    public class FacebookAccountReconnectData
    {
        [Json("k")]
        public long KnownBoundUserId;
    }
}
