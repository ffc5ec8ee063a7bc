// A stand-in for the game's server: the shop area's methods (bank, black market, VIP, gems, dragon, gifts).
using System.Collections.Generic;
using Assets.Model.Gameplay.Payments;

namespace GameServerStub
{
    public sealed partial class GameMethods
    {
        partial void RegisterShop()
        {
            _signInParts.Add(result =>
            {
                result.UnityProducts = _data.Products ?? new List<IapProduct>();
                if (_data.Packs != null)
                    result.Quests.AddRange(_data.Packs);
            });
        }
    }
}
