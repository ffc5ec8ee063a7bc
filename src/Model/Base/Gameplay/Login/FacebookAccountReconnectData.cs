namespace Assets.Model.Base.Gameplay.Login
{
    using Json;

    public class FacebookAccountReconnectData
    {
        [Json("k")]
        public long KnownBoundUserId;
    }
}
