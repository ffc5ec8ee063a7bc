/*
 * Buys an alliance resource pack with the user's resources. The client sends the price it shows
 * together with the pack type. Validate requires membership, a city, no alliance deletion in
 * progress, a static pack matching that price and type, and enough resources. PreEdit deducts the
 * price locally, Edit credits back any difference from what the server charged, and Undo refunds
 * the price.
 */
using Assets.Model.Common.Errors;
using Assets.Model.Base.Gameplay.Alliances.Cities.Data;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Network.GameServer;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay;
using Json = Assets.Serialization;

using Assets.Model.Gameplay.Static;
namespace Assets.Model.Base.Gameplay.Alliances.Cities.Commands
{
	public class BuyAllianceResourcePackCmd : UserEditCmd<BuyAllianceResourcePackCmd.Input, Resources>
    {
        public class Input
        {
            [Json.Json("r")]
            public Resources Price;

            /// <summary>
            /// Pack type as an int, cast from AllianceResourcePackType in the constructor.
            /// </summary>
            [Json.Json("t")]
            public int Type;
        }
        
        public BuyAllianceResourcePackCmd(Resources price, AllianceResourcePackType type)
        {
            const string CMD_NAME = "BuyAllianceResourcePack";
            Init(CMD_NAME, new Input { Price = price, Type = (int)type });
        }

        protected override void Validate(UserReadContext user, Input input)
        {
            if (!user.Alliance.HasAlliance)
            {
                throw new ClientLogicException(ErrorCode.Alliance_UserIsNotAllianceMember, "Not in alliance");
            }

            if (!user.Alliance.City.HasAllianceCity)
            {
                throw new ClientLogicException(ErrorCode.AllianceCity_AllianceHasNoCity, "No alliance city discovered");
            }

            if (user.Alliance.DeletionInProgress)
            {
                throw new ClientLogicException(ErrorCode.Alliance_Deleted, "Alliance city is deleting");
            }

            // Price and type together select the pack, so a price absent from the static data is
            // rejected before anything is sent.
            AllianceResourcesPack resourcePack = StaticData.Current.AllianceCityData.GetResourcePack(input.Price, input.Type);

            if (resourcePack == null)
            {
                throw new ClientLogicException(ErrorCode.AllianceCity_ResourcePackNotFound, "Resource pack not found");
            }

            if (!user.Resources.IsEnough(input.Price))
            {
                throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enough resources");
            }
        }

        /// <summary>
        /// The price is deducted before the reply, so the local balance shows the spend
        /// immediately.
        /// </summary>
        protected override void PreEdit(UserEditContext user, Input input)
        {
            user.Resources.Substract(input.Price);
        }

        protected override void Edit(UserEditContext user, Input input, Resources output)
        {
            // Credits back the gap when the server charged a different amount. For example, a
            // price of 200 against an output of 150 credits 50.
            if(output.NotEquals(input.Price))
            {
                user.Resources.Add(input.Price.Substract(output));
            }
        }

        /// <summary>
        /// Refunds the full price deducted in PreEdit.
        /// </summary>
        protected override void Undo(UserEditContext user, Input input)
        {
            user.Resources.Add(input.Price);
            return;
        }
    }
}
