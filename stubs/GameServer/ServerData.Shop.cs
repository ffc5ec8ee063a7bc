// A stand-in for the game's server: the shop area's own sections of ServerData.json.
using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Triggers.Data;
using Assets.Model.Gameplay.Misc.FreeGifts;
using Assets.Model.Gameplay.Payments;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Serialization;

namespace GameServerStub
{
    public sealed partial class ServerData
    {
        /// <summary>
        /// The store's products that sign-in lists (UnityProducts).
        /// </summary>
        [Json("products")]
        public List<IapProduct> Products;

        /// <summary>
        /// The first-deposit quests that sign-in sends with the other quests: each is a pack of
        /// the store's products.
        /// </summary>
        [Json("packs")]
        public List<Quest> Packs;

        /// <summary>
        /// The offers' packs (GetTriggerPacks answers those of the user's promotions).
        /// </summary>
        [Json("triggerPacks")]
        public List<TriggerPack> TriggerPacks;

        /// <summary>
        /// The gifts the stand-in holds for Facebook gift requests, by the request id's start.
        /// </summary>
        [Json("freeGifts")]
        public List<FreeGift> FreeGifts;
    }
}
