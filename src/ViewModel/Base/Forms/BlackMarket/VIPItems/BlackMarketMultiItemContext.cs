/*
 * Base for VIP shop cards that merge several black-market items into one entry. Items collects the
 * grouped item ids, and each subclass decides in AddIfTheSame whether a given item belongs to the
 * group.
 */
using System.Collections.Generic;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Commands;
using Assets.Model.Gameplay.Shop.BlackMarket.Commands;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Network.GameServer;

namespace Assets.ViewModel.Base.Forms.BlackMarket.VIPItems
{
    public abstract class BlackMarketMultiItemContext : BlackMarketVipItemContext
    {
        public readonly List<int> Items = new List<int>();
        
        public abstract bool AddIfTheSame(UserReadContext user, BlackMarketItem item);
    }
}
