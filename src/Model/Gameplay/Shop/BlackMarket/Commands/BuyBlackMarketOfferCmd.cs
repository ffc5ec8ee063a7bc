/*
 * Buys a black-market offer that is either a stack of troops or one part of a technology drawing;
 * any other object type is rejected. Validate loads the object type and its price, scaling the
 * price for troops. It then checks resources, level gates, daily limits and the allowed count or
 * part number. The type and price it caches steer PreEdit, Undo and Notify. PreEdit grants the
 * troops or drawing part, moves the matching daily counter and then charges the price; Undo takes
 * the same steps back. Input.Number is the troop count for troops and the zero-based part index
 * for drawings.
 */
using System.Linq;
using Assets.Model.Common.Analytics;
using Assets.Model.Common.Errors;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Technologies;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Network.GameServer;
using Assets.Serialization;
using System;

namespace Assets.Model.Gameplay.Shop.BlackMarket.Commands
{
    public class BuyBlackMarketOfferCmd : UserEditCmd<BuyBlackMarketOfferCmd.Input, BuyBlackMarketOfferCmd.Output>
    {
        public class Input
        {
            [Json("i")]
            public int TypeId;

            [Json("n")]
            public int Number;

            [Json("x")]
            public int? XPos;

            [Json("y")]
            public int? YPos;

            [Json("m")]
            public bool? Mirorred;

            [Json("s")] 
            public int? SlotId;
        }

        public class Output
        {
            [Json("i")]
            public long? SceneObjectId;
        }

        /// <summary>
        /// Offer price from the shop, scaled by the troop count for troops; PreEdit charges it and
        /// Undo refunds it.
        /// </summary>
        private Resources _price;
        /// <summary>
        /// Object type loaded in Validate; whether it has TroopsInfo or DrawingInfo picks the troop
        /// or drawing branch in every later step.
        /// </summary>
        private SceneObjectType _type;

        public BuyBlackMarketOfferCmd(int typeId, int number)
        {
            EventCategory = EventCategory.Shop;
            Init("BlackMarket.Buy", new Input { TypeId = typeId, Number = number });
        }

        protected override void Validate(UserReadContext user, Input input)
        {
            var bmData = StaticData.Current.BlackMarketData;
            _type = StaticData.GetObjectType(input.TypeId);
            _price = user.Shop.GetBlackMarketPrice(input.TypeId);
            if (_type.TroopsInfo != null)
            {
                // Only troop prices scale with Number, e.g. a unit price of 20 and a Number of 5
                // give 100; a drawing part keeps its single price.
                _price.Scale(input.Number);
            }

            if (!user.Resources.IsEnough(_price))
            {
                throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enought resources");
            }

            if (_type.TroopsInfo != null)
            {
                // Troops without SupportParameters need TroopsMinimalUserLevel and count against
                // TroopsPurchasesDailyLimit; missiles among them also need
                // MissilesMinimalUserLevel. Troops with SupportParameters use the strategy level
                // and strategy daily limit instead.
                if (_type.TroopsInfo.SupportParameters == null && user.Experience.Level < bmData.TroopsMinimalUserLevel)
                {
                    throw new ClientLogicException(ErrorCode.Kit_WrongUserLevel, "Too low user level to buy offer");
                }

                if(_type.TroopsInfo.SupportParameters == null && _type.TroopsInfo.GroupId == TroopsGroupId.Missile
                    && user.Experience.Level < bmData.MissilesMinimalUserLevel)
                {
                    throw new ClientLogicException(ErrorCode.Kit_WrongUserLevel, "Too low user level to buy offer");
                }

                if (_type.TroopsInfo.SupportParameters != null &&
                    user.Experience.Level < bmData.StrategyTroopsMinimalUserLevel)
                {
                    throw new ClientLogicException(ErrorCode.Kit_WrongUserLevel, "Too low user level to buy offer");
                }

                // A limit counts as reached once the counter equals it, e.g. a limit of 3 allows
                // purchases while the counter is 0, 1 or 2.
                if(_type.TroopsInfo.SupportParameters == null 
                    && user.BlackMarket.TroopsPurchasesCount >= bmData.TroopsPurchasesDailyLimit)
                {
                    throw new ClientLogicException(ErrorCode.BlackMarket_TroopsPurchaseDailyLimitReached, "Daily limit of purchased troops is reached");
                }

                if (_type.TroopsInfo.SupportParameters != null &&
                    user.BlackMarket.StrategyTroopsPurchasesCount >= bmData.StrategyTroopsPurchasesDailyLimit)
                {
                    throw new ClientLogicException(ErrorCode.BlackMarket_StrategyTroopsPurchaseDailyLimitReached,
                        "Daily limit of purchased strategy troops is reached");
                }

                // SingleOrDefault throws if more than one entry matches the type id, and gives
                // null when none does.
                var purchaseInfo = bmData.TroopTypes.SingleOrDefault(type => (int)type.TroopsTypeId == _type.Id);
                if (purchaseInfo == null)
                {
                    throw new ClientLogicException(ErrorCode.Generic_InvalidObjectType, "Invalid troops type");
                }
                // MinCount and MaxCount are both inclusive bounds for the troop count.
                if (input.Number > purchaseInfo.MaxCount || input.Number < purchaseInfo.MinCount)
                {
                    throw new ClientLogicException(ErrorCode.Generic_TroopsWrongCount, "Invalid troops count set");
                }
            }
            else if (_type.DrawingInfo != null)
            {
                // A drawing priced in black crystals skips the level gate, the daily limit and the
                // nearest-technology check, but the same part cannot be bought twice.
                var boughtForCrystals = _price != null && _price.BlackCrystals > 0;
                
                if(!boughtForCrystals && user.Experience.Level < bmData.DrawingsMinimalUserLevel)
                    throw new ClientLogicException(ErrorCode.Kit_WrongUserLevel, "Too low user level to buy offer");

                if(!boughtForCrystals 
                    && user.BlackMarket.DrawingsPurchasesCount >= bmData.DrawingsPurchasesDailyLimit)
                {
                    throw new ClientLogicException(ErrorCode.BlackMarket_DrawingPurchaseDailyLimitReached, "Daily limit of purchased drawings is reached");
                }

                // The technology id is the drawing type id minus 100, e.g. drawing type 105 maps
                // to technology 5.
                var techTypeId = _type.Id - 100;
                int price;
                // With SellNearestNeededDrawings off, the technology must have an entry in
                // PriceByTechnologyId.
                if (! AppModel.Settings.Features.BlackMarket.SellNearestNeededDrawings 
                    && !bmData.PriceByTechnologyId.TryGetValue(techTypeId, out price))
                    throw new ClientLogicException(ErrorCode.Generic_InvalidObjectType, "Invalid drawing type");

                if (AppModel.Settings.Features.BlackMarket.SellNearestNeededDrawings)
                {
                    // With the feature on, a drawing not bought for crystals must belong to one of
                    // the nearest unlearned technologies that have drawings.
                    if (!boughtForCrystals && user.Technologies.GetNearestUnlearnedTechnologiesWithDrawings().All(type => type.Id != techTypeId))
                        throw new ClientLogicException(ErrorCode.BlackMarket_TechnologyShouldBeNearestToLearn, "Technology should be nearest to learn");
                }
                else
                {                        
                    // With the feature off, the technology must already be learned or be one of
                    // those nearest technologies.
                    var technology = user.Technologies[techTypeId];
                    if (technology == null
                        && user.Technologies.GetNearestUnlearnedTechnologiesWithDrawings().All(type => type.Id != techTypeId))
                        throw new ClientLogicException(ErrorCode.BlackMarket_TechnologyShouldBeLearnedOrBeNearestToLearn, "Technology should be learned or be nearest to learn");
                }

                // Parts are indexed from zero, so Number must stay below PartsCount, e.g. 0 to 3
                // for four parts.
                if (input.Number >= _type.DrawingInfo.PartsCount)
                    throw new ClientLogicException(ErrorCode.Drawing_PartNotFound, "Wrong part number");

                if (boughtForCrystals)
                {
                    // Only crystal purchases are checked for a part the user already owns.
                    if (user.Drawings.HasDrawingPart(new DrawingPart { TypeId = _type.Id, Part = input.Number }))
                        throw new ClientLogicException(ErrorCode.BlackMarket_DrawingPartAlreadyPurchased, "Drawing part is already purchased");
                }
            }
            else
                throw new ClientLogicException("Can buy only troops or drawings");
        }

        protected override void PreEdit(UserEditContext user, Input input)
        {
            if (_type.TroopsInfo != null)
            {
                BuyTroopsOffer(user, input.Number);
            }
            else if (_type.DrawingInfo != null)
            {
                BuyDrawingOffer(user, input.Number);
            }

            // The price is charged after the goods are granted; Undo refunds it after taking them
            // back.
            user.Resources.Substract(_price);

            user.Buying.Update(true, false);
        }

        protected override void Edit(UserEditContext user, Input input, Output output)
        {
            Notify(user, input);
        }

        /// <summary>
        /// On a full user refresh only the notification is raised.
        /// </summary>
        protected override void EditOnFullUserRefresh(UserEditContext user, Input input, Output output)
        {
            Notify(user, input);
        }

        protected override void Undo(UserEditContext user, Input input)
        {
            if (_type.TroopsInfo != null)
            {
                UndoBuyTroopsOffer(user, input.Number);
            }
            else if (_type.DrawingInfo != null)
            {
                UndoBuyDrawingOffer(user, input.Number);
            }

            user.Resources.Add(_price);

            user.Buying.Update(true, false);
        }

        private void Notify(UserEditContext user, Input input)
        {
            // Drawing notifications get Number + 1, which turns the zero-based part index into a
            // one-based one.
            if (_type.TroopsInfo != null)
                user.Notifications.BlackMarketTroopsBought(input.TypeId, input.Number);
            else if (_type.DrawingInfo != null)
                user.Notifications.BlackMarketDrawingBought(input.TypeId, input.Number + 1);
        }

        private void BuyDrawingOffer(UserEditContext user, int partNum)
        {
            var drawingPart = new DrawingPart {TypeId = _type.Id, Part = partNum};
            user.Drawings.AddDrawingPart(drawingPart);
            // The drawing daily counter moves only when the price has no black crystals, in line
            // with Validate exempting crystal purchases from the limit.
            if (Math.Abs(_price.BlackCrystals) <= Double.Epsilon)
                user.BlackMarket.DrawingsPurchasesCount++;
        }

        private void UndoBuyDrawingOffer(UserEditContext user, int partNum)
        {
            var drawingPart = new DrawingPart { TypeId = _type.Id, Part = partNum };
            user.Drawings.RemoveDrawingPart(drawingPart);
            // Decrements under the same condition, so the counter returns to its earlier value.
            if (Math.Abs(_price.BlackCrystals) <= Double.Epsilon)
                user.BlackMarket.DrawingsPurchasesCount--;
        }

        private void BuyTroopsOffer(UserEditContext user, int count)
        {
            var troops = new Troops.Troops();
            troops.AddTroops(_type.Id, count);
            // Missiles go to the missile storage and every other group goes to the main troops.
            if (_type.TroopsInfo.GroupId != TroopsGroupId.Missile)
                user.Troops.AddTroops(troops);
            else
                user.Troops.MissileStorage.AddTroops(troops);
            // Support troops count against the strategy limit. Others count against the troop
            // limit and are also recorded in stats as built.
            if (_type.TroopsInfo.SupportParameters != null)
                user.BlackMarket.StrategyTroopsPurchasesCount++;
            else
            {
                user.BlackMarket.TroopsPurchasesCount++;
                user.Stats.TroopsBuilt(troops);
            }
        }

        private void UndoBuyTroopsOffer(UserEditContext user, int count)
        {
            var troops = new Troops.Troops();
            troops.AddTroops(_type.Id, count);
            if (_type.TroopsInfo.GroupId != TroopsGroupId.Missile)
                user.Troops.RemoveTroops(troops);
            else
                user.Troops.MissileStorage.RemoveTroops(troops);
            if (_type.TroopsInfo.SupportParameters != null)
                user.BlackMarket.StrategyTroopsPurchasesCount--;
            else
            {
                user.BlackMarket.TroopsPurchasesCount--;
                // Reverses the stats entry that BuyTroopsOffer made.
                user.Stats.TroopsBuiltCanceled(troops);
            }
        }
    }
}
