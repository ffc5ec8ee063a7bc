namespace Assets.Model.Base.Gameplay.Login
{
    using Assets.Serialization;
    using Network.GameServer;
    using Network.GameServer.Dto;
    using Static;

    public class GetStaticDataCmd
        : GameCmd<string, StaticData>
    {
        public GetStaticDataCmd(string staticDataHash = null)
        {
            Init("Client.GetStaticData", staticDataHash ?? string.Empty)
                .IgnoreResponseSignature()
                .UseHttpGet();
        }
        protected override void OnOk(StaticData result)
        {
            StaticData.Current = result;
        }
    }
}
