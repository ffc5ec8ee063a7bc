/*
 * A list of account credentials plus a client GUID, mapped to one-letter JSON keys.
 */
using System.Collections.Generic;
using Assets.Model.Gameplay.Login;
using Assets.Serialization;

namespace Assets.Model.Common.Settings
{
    public class ClientData
    {
        [Json("a")] public List<AuthServerUserCredentials> Accounts;
        [Json("g")] public string ClientGUID;
    }
}
