/*
 * Moves the alliance city to a new map position, using up one city-teleport item the user owns.
 * Validate checks membership, the city, that no deletion is running, the user's rights and trial
 * status, a cooldown since the last move, the target position and that the item is owned. PreEdit
 * takes the item away and keeps it, so that Undo can give the same item back. Whichever reply
 * arrives, the city is loaded again so that its new position comes from the reload and not from a
 * local edit.
 */
using System;
using Assets.Model.Common.Errors;
using Assets.Model.Base.Gameplay.Alliances.Cities.Data;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Network.GameServer;
using Assets.ViewModel.Base.Controls.MainScene.Map;
using Assets.Serialization;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay;

using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Controls.MainScene.Map;
namespace Assets.Model.Base.Gameplay.Alliances.Cities.Commands
{
    public class TeleportCityCmd : UserEditCmd<TeleportCityCmd.Input, TeleportCityCmd.Output>
    {
        /// <summary>
        /// The item PreEdit removed. Undo adds this same object back.
        /// </summary>
        private UserBmiData _removedItem;

        public TeleportCityCmd(MapPos pos)
        {
            Init("TeleportCity", new Input
            {
                Pos = pos
            });
        }

        private void ValidateAllianceNovice(UserReadContext user)
        {
            if (user.Alliance.UserIsTrial)
                throw new ClientLogicException(ErrorCode.AllianceCity_AllianceMemberIsOnTrialPeriod, "Alliance member is on trial period");
        }

        private void ValidateCityPermissions(UserReadContext user)
        {
            if (!user.Alliance.City.HasCityPermissions())
                throw new ClientLogicException(ErrorCode.AllianceCity_OperationIsNotPermitted, "Operation is not permitted");
        }

        protected override void Validate(UserReadContext user, Input input)
        {
            if (!user.Alliance.HasAlliance)
                throw new ClientLogicException(ErrorCode.Alliance_UserIsNotAllianceMember, "User not in alliance");
            if (!user.Alliance.City.HasAllianceCity)
                throw new ClientLogicException(ErrorCode.AllianceCity_AllianceHasNoCity, "No city found");
            if (user.Alliance.DeletionInProgress)
                throw new ClientLogicException(ErrorCode.Alliance_Deleted, "Alliance deletion is in progress");

            ValidateCityPermissions(user);
            ValidateAllianceNovice(user);

            // A city that has never moved has no time, so it skips the cooldown.
            DateTime? teleportationTime = user.Alliance.City.LastTeleportationTime;
            // The cooldown is measured against the normalization time. For example, with a 24-hour
            // period and a last move 10 hours ago, 10 is less than 24, so the move is refused. At
            // exactly 24 hours it is allowed.
            if (teleportationTime.HasValue && (user.Normalization.Time - teleportationTime.Value).TotalHours < StaticData.Current.AllianceCityData.AllianceCityTeleportationPeriodHours)
                throw new ClientLogicException(ErrorCode.AllianceCity_CantMoveCityOften, "Cannot move city often");
            // Choosing the city's current position counts as taken, so a move onto its own spot is
            // refused.
            if (user.Alliance.City.MapPos == new MapPosStruct(input.Pos))
                throw new ClientLogicException(ErrorCode.AllianceCity_PositionIsTaken, "Position taken");
            if (!AppModel.Map.ValidateCityPos(input.Pos))
                throw new ClientLogicException(ErrorCode.AllianceCity_InvalidPosition, "Invalid position");

            
            // The teleport item's static definition must exist before the user's ownership of it
            // can be checked.
            BlackMarketItem item = StaticData.Current.BlackMarketData.GetType((int)BlackMarketItemId.CityTeleporting);
            if (item == null)
                throw new ClientLogicException(ErrorCode.BlackMarket_CannotFindItem, "Item not found!");
            if (!user.BlackMarket.HasItems(item))
                throw new ClientLogicException(ErrorCode.BlackMarket_CannotFindBoughtItem, "User has no item");
        }

        protected override void PreEdit(UserEditContext user, Input input)
        {
            // Takes one active teleport item before the reply and keeps it for Undo.
            _removedItem = user.BlackMarket.RemoveActiveItem(BlackMarketItemId.CityTeleporting);
        }

        /// <summary>
        /// The city's new place comes with the city asked for again, on either reply.
        /// </summary>
        protected override void Edit(UserEditContext user, Input input, Output output)
        {
            EditOnFullUserRefresh(user, input, output);
        }

        protected override void EditOnFullUserRefresh(UserEditContext user, Input input, Output output)
        {
            user.Alliance.City.LoadCity();
        }

        protected override void Undo(UserEditContext user, Input input)
        {
            user.BlackMarket.AddItem(_removedItem);
            return;
        }

        public class Input
        {
            [JsonAttribute("p")]
            public MapPos Pos;
        } 

        public class Output
        {
            /// <summary>
            /// Type of the item the reply reports as used. Nothing in this class reads it.
            /// </summary>
            [JsonAttribute("i")]
            public BlackMarketItemId UsedItemTypeId;
        }
    }
}
