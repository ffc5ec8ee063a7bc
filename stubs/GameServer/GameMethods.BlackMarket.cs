// A stand-in for the game's server: the black market's proto-crystals offers, drawing parts and sector skins.
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Common.Errors;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjects.Info;
using Assets.Model.Gameplay.SectorScene;
using Assets.Model.Gameplay.Shop.BlackMarket.Commands;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Static.Data;
using Assets.Model.Gameplay.Users.Data;
using Void = Assets.Model.Network.GameServer.Void;

namespace GameServerStub
{
    public sealed partial class GameMethods
    {
        partial void RegisterBlackMarket()
        {
            // A boost raises its value up to the cap, as the client's edit does, and is listed among
            // the user's bought boosts, which the client's edit does not add (the tab hides them).
            UserCommand<BuyCaravansCapacityBoostCmd.Input, Void>("BlackMarket.BuyCaravansCapacity", (user, input) =>
            {
                var boost = _data.Static.BlackMarketData.CaravansCapacityBoosts.FirstOrDefault(b => b.TypeId == input.CaravansBoostId);
                if (boost == null)
                    throw new ServerFault(ErrorCode.BlackMarket_InvalidCaravansCapacityBoostId, "Invalid caravans boost id");
                var construction = user.ConstructionData;
                construction.CaravanCapacityPercentBoost = Raise(user, boost.Price, construction.CaravanCapacityPercentBoost ?? 0, boost.BoostValue,
                    _data.Static.KnownUsersData.MaxCaravansCapacityBoost, ErrorCode.BlackMarket_CaravansCapacityBoostLimitReached);
                (user.CaravansCapacityBoosts ?? (user.CaravansCapacityBoosts = new List<CaravansCapacityBoostType>())).Add(boost);
                return null;
            });
            UserCommand<BuyExtraFavoriteUsersCmd.Input, Void>("BlackMarket.BuyExtraFavoriteUsers", (user, input) =>
            {
                var boost = _data.Static.BlackMarketData.ExtraFavoriteUsersBoosts.FirstOrDefault(b => b.TypeId == input.BoostId);
                if (boost == null)
                    throw new ServerFault(ErrorCode.BlackMarket_InvalidExtraFavoriteUsersBoostId, "Invalid favorites boost id");
                var known = user.KnownUsersData;
                known.ExtraFavoriteUsersCount = Raise(user, boost.Price, known.ExtraFavoriteUsersCount, boost.BoostValue,
                    _data.Static.KnownUsersData.MaxExtraFavoriteUsersLimit, ErrorCode.BlackMarket_MaximumExtraFavoriteUsersReached);
                (user.ExtraFavoritePlayersBoosts ?? (user.ExtraFavoritePlayersBoosts = new List<ExtraFavoriteUsersBoostType>())).Add(boost);
                return null;
            });
            UserCommand<BuyBlackMarketOfferCmd.Input, BuyBlackMarketOfferCmd.Output>("BlackMarket.Buy", BuyDrawingPart);

            // Sector skins: a bought skin is kept, and the selected one (-1 for none).
            UserCommand<int, Void>("BuyCitySkin", (user, typeId) =>
            {
                var skin = _data.Static.SectorSkinTypes.FirstOrDefault(s => s.Id == typeId);
                if (skin == null)
                    throw new ServerFault(ErrorCode.CitySkin_NotFound, "No sector skin " + typeId);
                var skins = user.CitySkinsData ?? (user.CitySkinsData = new UserCitySkinData { PurchasedSkinTypeIds = new List<int>() });
                if (skins.PurchasedSkinTypeIds.Contains(typeId))
                    throw new ServerFault(ErrorCode.CitySkin_AlreadyPurchased, "The skin is already bought");
                Pay(user, skin.Price);
                skins.PurchasedSkinTypeIds.Add(typeId);
                return null;
            });
            UserCommand<int, Void>("SelectCitySkin", (user, typeId) =>
            {
                var skins = user.CitySkinsData;
                if (skins == null || typeId >= 0 && !skins.PurchasedSkinTypeIds.Contains(typeId))
                    throw new ServerFault(ErrorCode.CitySkin_NotFound, "The skin is not bought");
                skins.CurrentSkinTypeId = typeId < 0 ? SectorSkinType.DefaultId : typeId;
                return null;
            });
        }

        /// <summary>
        /// A boosted value raised by the boost for its price, up to the cap; one at the cap is refused.
        /// </summary>
        private static int Raise(UserGameData user, Resources price, int value, int boost, int max, ErrorCode limitReached)
        {
            if (value >= max)
                throw new ServerFault(limitReached, "Maximum boost reached");
            Pay(user, price);
            return Math.Min(value + boost, max);
        }

        /// <summary>
        /// A drawing's part, as the client's PreEdit adds it: into the drawing archive, for the
        /// price the client's shop reads (the drawing's price per part, or the black market's price
        /// for it); only a part not paid in black crystals counts against the day's purchases.
        /// </summary>
        private BuyBlackMarketOfferCmd.Output BuyDrawingPart(UserGameData user, BuyBlackMarketOfferCmd.Input input)
        {
            var type = ObjectType(input.TypeId);
            if (type.DrawingInfo == null)
                throw new ServerFault(ErrorCode.Generic_InvalidObjectType, "Only drawings are sold here");
            if (input.Number < 0 || input.Number >= type.DrawingInfo.PartsCount)
                throw new ServerFault(ErrorCode.Drawing_PartNotFound, "Wrong part number");
            int gold;
            var prices = _data.Static.BlackMarketData.PriceByTechnologyId;
            var price = type.DrawingInfo.PricePerPart != null ? type.DrawingInfo.PricePerPart.Clone()
                : Resources.FromGoldMoney(prices != null && prices.TryGetValue(type.Id, out gold) ? gold : 0);
            Pay(user, price);

            var drawings = user.DrawingArchive.Drawings;
            var drawing = drawings.FirstOrDefault(d => d.TypeId == type.Id);
            if (drawing == null)
            {
                drawing = new SceneObject { TypeId = type.Id, DrawingInfo = new DrawingObjInfo { DrawingParts = new int[type.DrawingInfo.PartsCount] } };
                drawings.Add(drawing);
            }
            drawing.DrawingInfo.DrawingParts[input.Number]++;
            if (price.BlackCrystals <= 0)
                user.BlackMarketData.DrawingsPurchasesCount++;
            return new BuyBlackMarketOfferCmd.Output();
        }
    }
}
