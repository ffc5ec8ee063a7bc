/*
 * A user edit command that renames the sector, paid either by using up an owned rename item or by
 * paying its price. Validate checks payment first, then the name, and on the buy path caches the
 * static item in _item for PreEdit and Undo. PreEdit takes payment and saves the old name, but
 * sets a localized placeholder text rather than the requested name. Undo refunds and restores the
 * saved name.
 */
using Assets.Model.Common.Analytics;
using Assets.Model.Common.Errors;
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Static;
using Assets.Model.Network.GameServer;
using Assets.Serialization;

namespace Assets.Model.Gameplay.SectorScene
{
    public class SetSectorNameCmd : UserEditCmd<SetSectorNameCmd.Input, Void>
    {
        private string _oldName;
        private BlackMarketItem _item;

        public SetSectorNameCmd(string name, bool buyItem = false)
        {
            EventCategory = EventCategory.Profile;
            
            Init("SetSectorNameForItem", new Input
            {
                Name = name,
                BuyBlackMarketItem = buyItem
            });
        }
        
        protected override void Validate(UserReadContext user, Input input)
        {
            var name = input.Name;
            var buyItem = input.BuyBlackMarketItem;
            
            // Payment is checked before the name, so a user who can't pay gets the payment error
            // even for a bad name.
            if (!buyItem)
            {
                if (user.BlackMarket.BoughtItems == null || !user.BlackMarket.BoughtItems.Exists(item => item.Id == BlackMarketItemId.ItemRenameSector))
                {
                    throw new ClientLogicException(ErrorCode.Sector_NoItemToRenameSector, "User dont have item to rename sector");
                }
            }
            else
            {
                _item = StaticData.Current.BlackMarketData.GetType((int)BlackMarketItemId.ItemRenameSector);
                if (!user.Resources.IsEnough(_item.Price))
                {
                    throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enought resources");
                }
            }
            
            // Names must have 1 to 15 characters and contain no '#' or '№': "" fails, a
            // 16-character name fails, "Base#2" fails.
            if (string.IsNullOrEmpty(name))
            {
                throw new ClientLogicException(ErrorCode.Sector_InvalidName, "Invalid sector name");
            }

            if (name.Length > 15)
            {
                throw new ClientLogicException(ErrorCode.Sector_InvalidName, "Invalid sector name");
            }
            
            if (name.Contains("#") || name.Contains("№"))
            {
                throw new ClientLogicException(ErrorCode.Sector_InvalidName, "Invalid sector name");
            }
        }

        protected override void PreEdit(UserEditContext user, Input input)
        {
            if (!input.BuyBlackMarketItem)
            {
                user.BlackMarket.RemoveItems((int)BlackMarketItemId.ItemRenameSector);
            }
            else
            {
                user.Resources.Substract(_item.Price);
            }

            _oldName = user.Sector.Name;
            // The sector shows the localized placeholder text locally; the requested input.Name is
            // not written here.
            var newName = Localizer.Instance.Localize("userInfo-updatingNick");
            user.Sector.Name = newName;
            AppModel.UserNotes.Update(user.Id, newName, user.Sector.Avatar);
        }

        protected override void Undo(UserEditContext user, Input input)
        {
            if (!input.BuyBlackMarketItem)
            {
                user.BlackMarket.AddItems((int)BlackMarketItemId.ItemRenameSector);
            }
            else
            {
                user.Resources.Add(_item.Price);
            }
            // Restores the saved name and points the user note back at it.
            user.Sector.Name = _oldName;
            AppModel.UserNotes.Update(user.Id, _oldName, user.Sector.Avatar);
        }
        
        public class Input
        {
            [Json("n")] public string Name;
            [Json("b")] public bool BuyBlackMarketItem;
        }
    }
}
