/*
 * Fetches static game data from the game server by HTTP GET without checking the response
 * signature, and installs it as StaticData.Current.
 */
using System;
using Assets.Model.Gameplay.Static;
using Assets.Model.Network.GameServer;
using Void = Assets.Model.Network.GameServer.Void;

namespace Assets.Model.Gameplay.Login
{
    public class GetStaticDataCmd : GameCmd<string, StaticData>
    {
        public GetStaticDataCmd(string staticDataHash = null) 
        {
            // A null hash is sent as an empty string.
            Init("Client.GetStaticData", staticDataHash ?? String.Empty).IgnoreResponseSignature().UseHttpGet();
        }

        protected override void OnOk(StaticData result)
        {
            StaticData.Current = result;
        }

    }
}
