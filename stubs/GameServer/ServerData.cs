// A stand-in for the game's server: its static data and new user, read from ServerData.json.
using System.Collections.Generic;
using System.IO;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Users.Data;
using Assets.Model.Network.GameServer.Utils;
using Assets.Serialization;
using Assets.Serialization.Json2;

namespace GameServerStub
{
    /// <summary>
    /// The file is the program's own wire format: "static" is a StaticData, "user" the UserGameData
    /// every new user starts from, "parameters" the sign-in parameters; each area's own sections
    /// are in ServerData.&lt;Area&gt;.cs.
    /// </summary>
    public sealed partial class ServerData
    {
        [Json("static")]
        public StaticData Static;

        [Json("user")]
        public UserGameData NewUser;

        /// <summary>
        /// The feature switches sign-in hands the client ("us:{...}" is the unit settings).
        /// </summary>
        [Json("parameters")]
        public List<string> SignInParameters;

        [JsonSkip]
        public string StaticHash;

        public static ServerData Load(string path)
        {
            var data = Json2.DeserializeStr<ServerData>(File.ReadAllText(path));
            data.StaticHash = SignatureUtils.GetMd5Hash(Json2.SerializeStr(data.Static));
            if (data.Static.BlackMarketData != null)
                data.Static.BlackMarketData.Cache();
            if (data.Static.DragonAbilitiesData != null)
                data.Static.DragonAbilitiesData.Cache();
            return data;
        }

        /// <summary>
        /// A fresh copy, so the template is never changed by a user.
        /// </summary>
        public UserGameData CreateUserGameData()
        {
            return Json2.DeserializeStr<UserGameData>(Json2.SerializeStr(NewUser));
        }
    }
}
