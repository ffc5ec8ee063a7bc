/*
 * Buys extra favorite-user slots for resources. Validate finds the boost by id, checks the price
 * and rejects the purchase once the extra count is at or above the maximum. PreEdit saves the old
 * count, adds the boost value up to the maximum and charges the price. Undo restores the saved
 * count and refunds the price.
 */
using System;
using System.Linq;
using Assets.Model.Common.Analytics;
using Assets.Model.Common.Errors;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Static;
using Assets.Model.Network.GameServer;
using Void = Assets.Model.Network.GameServer.Void;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Shop.BlackMarket.Commands
{
    public class BuyExtraFavoriteUsersCmd : UserEditCmd<BuyExtraFavoriteUsersCmd.Input, Void>
    {
        public class Input
        {
            [Json("i")] public ExtraFavoriteUsersBoostTypeId BoostId;
        }

        private ExtraFavoriteUsersBoostType _boostType;
        /// <summary>
        /// Count before PreEdit, kept so that Undo restores it exactly.
        /// </summary>
        private int _extraFavoriteUsersCount;

        public BuyExtraFavoriteUsersCmd(ExtraFavoriteUsersBoostTypeId typeId)
        {
            EventCategory = EventCategory.Shop;
            Init("BlackMarket.BuyExtraFavoriteUsers", new Input { BoostId = typeId });
        }

        protected override void Validate(UserReadContext user, Input input)
        {
            // SingleOrDefault throws if two boosts share the id and gives null if none matches.
            _boostType = StaticData.Current.BlackMarketData.ExtraFavoriteUsersBoosts.SingleOrDefault(type => type.TypeId == input.BoostId);
            if (_boostType == null)
            {
                throw new ClientLogicException(ErrorCode.BlackMarket_InvalidExtraFavoriteUsersBoostId,
                                               "Invalid favorites boost id");
            }
            if (!user.Resources.IsEnough(_boostType.Price))
            {
                throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources,
                                               "Not enough resources to buy offer");
            }
            if (user.KnownUsers.ExtraFavoriteUsersCount >= StaticData.Current.KnownUsersData.MaxExtraFavoriteUsersLimit)
            {
                throw new ClientLogicException(ErrorCode.BlackMarket_MaximumExtraFavoriteUsersReached,
                                               "Maximum extra favorite users reached");
            }
        }

        protected override void PreEdit(UserEditContext user, Input input)
        {
            _extraFavoriteUsersCount = user.KnownUsers.ExtraFavoriteUsersCount;
            // Capped at the maximum, e.g. 8 extra slots with a boost of 5 and a maximum of 10 give
            // 10.
            user.KnownUsers.ExtraFavoriteUsersCount = Math.Min(user.KnownUsers.ExtraFavoriteUsersCount + _boostType.BoostValue,
                StaticData.Current.KnownUsersData.MaxExtraFavoriteUsersLimit);
            user.Resources.Substract(_boostType.Price);
        }

        protected override void Edit(UserEditContext user, Input input, Void output)
        {
            Notify(user);
        }

        protected override void EditOnFullUserRefresh(UserEditContext user, Input input, Void output)
        {
            Notify(user);
        }

        protected override void Undo(UserEditContext user, Input input)
        {
            // Writing back the saved count undoes the cap correctly: in the example above, 10
            // returns to 8, whereas subtracting 5 would give 5.
            user.KnownUsers.ExtraFavoriteUsersCount = _extraFavoriteUsersCount;
            user.Resources.Add(_boostType.Price);
        }

        private void Notify(UserEditContext user)
        {
            user.Notifications.BlackMarketExtraUsersBought(_boostType);
        }
    }
}
