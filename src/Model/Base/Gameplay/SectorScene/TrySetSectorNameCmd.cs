using Assets.Model.Common.Analytics;
using Assets.Model.Common.Errors;
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Static;
using Assets.Model.Network.GameServer;
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.SectorScene
{
    /// <summary>
    /// Renames the sector by using an owned rename item or by paying its price, as SetSectorNameCmd
    /// does, but the server may refuse the name (invalid or taken, with names to pick from); then
    /// the item or price is given back and the old name returns.
    /// </summary>
    public class TrySetSectorNameCmd : UserEditCmd<TrySetSectorNameCmd.Input, TrySetSectorNameCmd.Output>
    {
        private string _oldName;
        private BlackMarketItem _item;

        public TrySetSectorNameCmd(string name, bool buyItem = false)
        {
            EventCategory = EventCategory.Profile;

            Init("TrySetSectorNameForItem", new Input
            {
                Name = name,
                BuyBlackMarketItem = buyItem
            });
        }

        /// <summary>
        /// The server's answer: whether the name was refused and which names it suggests.
        /// </summary>
        public Output Dto
        {
            get { return Response.Value; }
        }

        protected override void Validate(UserReadContext user, Input input)
        {
            var name = input.Name;

            if (!input.BuyBlackMarketItem)
            {
                if (user.BlackMarket.BoughtItems == null || !user.BlackMarket.BoughtItems.Exists(item => item.Id == BlackMarketItemId.ItemRenameSector))
                    throw new ClientLogicException(ErrorCode.Sector_NoItemToRenameSector, "User dont have item to rename sector");
            }
            else
            {
                _item = StaticData.Current.BlackMarketData.GetType((int)BlackMarketItemId.ItemRenameSector);
                if (!user.Resources.IsEnough(_item.Price))
                    throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enought resources");
            }

            // At most 15 characters; '#' and '№' are refused.
            if (string.IsNullOrEmpty(name) || name.Length > 15 || name.Contains("#") || name.Contains("№"))
                throw new ClientLogicException(ErrorCode.Sector_InvalidName, "Invalid sector name");
        }

        protected override void PreEdit(UserEditContext user, Input input)
        {
            if (!input.BuyBlackMarketItem)
                user.BlackMarket.RemoveItems((int)BlackMarketItemId.ItemRenameSector);
            else
                user.Resources.Substract(_item.Price);

            _oldName = user.Sector.Name;
            // Until the server answers, the sector shows a placeholder instead of the name.
            var newName = Localizer.Instance.Localize("userInfo-updatingNick");
            user.Sector.Name = newName;
            AppModel.UserNotes.Update(user.Id, newName, user.Sector.Avatar);
        }

        protected override void Edit(UserEditContext user, Input input, Output output)
        {
            if (output.InvalidName || output.Taken)
            {
                Undo(user, input);
                return;
            }

            user.Sector.Name = input.Name;
            AppModel.UserNotes.Update(user.Id, input.Name, user.Sector.Avatar);
        }

        protected override void Undo(UserEditContext user, Input input)
        {
            if (!input.BuyBlackMarketItem)
                user.BlackMarket.AddItems((int)BlackMarketItemId.ItemRenameSector);
            else
                user.Resources.Add(_item.Price);

            user.Sector.Name = _oldName;
            AppModel.UserNotes.Update(user.Id, _oldName, user.Sector.Avatar);
        }

        public class Input
        {
            [Json("n")] public string Name;
            [Json("b")] public bool BuyBlackMarketItem;
        }

        public class Output
        {
            [Json("i")] public bool InvalidName;
            [Json("t")] public bool Taken;
            [Json("a")] public string[] AlternativeNames;
        }
    }
}
