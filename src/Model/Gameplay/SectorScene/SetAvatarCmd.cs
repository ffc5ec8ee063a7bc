/*
 * A user edit command that sets the sector avatar. It is paid either by using up an owned
 * set-avatar item or by paying that item's price. Validate checks the id and the means of payment,
 * and on the buy path caches the static item that PreEdit and Undo later read from _item. PreEdit
 * takes payment, saves the old avatar, applies the new one and refreshes the user note. Undo
 * refunds and restores the saved avatar.
 */
using Assets.Model.Common.Analytics;
using Assets.Model.Common.Errors;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Static;
using Assets.Model.Network.GameServer;
using Assets.Serialization;

namespace Assets.Model.Gameplay.SectorScene
{
    public class SetAvatarCmd : UserEditCmd<SetAvatarCmd.Input, Void>
    {
        private string _prevAvatar;
        private BlackMarketItem _item;

        public SetAvatarCmd(string avatar, bool buyItem = false)
        {
            EventCategory = EventCategory.Profile;

            Init("SetAvatar", new Input
            {
                AvatarId = avatar,
                BuyBlackMarketItem = buyItem
            });
        }

        protected override void Validate(UserReadContext user, Input input)
        {
            int avatarId;
            // The id must parse as an integer from 0 to 18 inclusive: "7" passes, "19" or "abc"
            // throws.
            if (!int.TryParse(input.AvatarId, out avatarId))
            {
                throw new ClientLogicException(ErrorCode.Sector_InvalidAvatarId, "Invalid avatar");
            }
            
            if (avatarId < 0 || avatarId > 18)
            {
                throw new ClientLogicException(ErrorCode.Sector_InvalidAvatarId, "Invalid avatar");
            }

            // Without buying, the user must already own at least one set-avatar item. With buying,
            // the user must afford the item's price.
            if (!input.BuyBlackMarketItem)
            {
                if (user.BlackMarket.BoughtItems == null || !user.BlackMarket.BoughtItems.Exists(item => item.Id == BlackMarketItemId.ItemSetAvatar))
                {
                    throw new ClientLogicException(ErrorCode.Sector_NoItemToRenameSector, "User dont have item to rename sector");
                }
            }
            else
            {
                _item = StaticData.Current.BlackMarketData.GetType((int)BlackMarketItemId.ItemSetAvatar);
                if (!user.Resources.IsEnough(_item.Price))
                {
                    throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enought resources");
                }
            }
            
        }
        
        protected override void PreEdit(UserEditContext user, Input input)
        {
            // The previous avatar is saved before any change, so Undo can put it back.
            _prevAvatar = user.Sector.Avatar;
            
            if (!input.BuyBlackMarketItem)
            {
                // Uses up exactly one owned copy, matching the single copy Undo adds back.
                user.BlackMarket.RemoveItems((int)BlackMarketItemId.ItemSetAvatar, 1);
            }
            else
            {
                user.Resources.Substract(_item.Price);
            }

            user.Sector.Avatar = input.AvatarId;
            UpdateNote(user, input.AvatarId);
            user.Sector.OnUserInfoChanged.Enqueue();
        }

        protected override void Edit(UserEditContext user, Input input, Void output)
        {
            // Edit only raises the avatar-changed notification; the state change already happened
            // in PreEdit.
            user.Notifications.AvatarChanged();
        }

        protected override void EditOnFullUserRefresh(UserEditContext user, Input input, Void output)
        {
            // Reapplies the note after a full refresh, which may replace the local user data.
            UpdateNote(user, input.AvatarId);
        }

        protected override void Undo(UserEditContext user, Input input)
        {
            if (!input.BuyBlackMarketItem)
            {
                user.BlackMarket.AddItems((int)BlackMarketItemId.ItemSetAvatar);
            }
            else
            {
                user.Resources.Add(_item.Price);
            }
            
            user.Sector.Avatar = _prevAvatar;
            UpdateNote(user, _prevAvatar);
            
            user.Sector.OnUserInfoChanged.Enqueue();
        }
        
        /// <summary>
        /// Writes this user's current sector name together with the given avatar into the user
        /// notes.
        /// </summary>
        private static void UpdateNote(UserReadContext user, string avatar)
        {
            AppModel.UserNotes.Update(user.Id, user.Sector.Name, avatar);
        }

        public class Input
        {
            /// <summary>
            /// Json keys are the short names the input is serialized under.
            /// </summary>
            [Json("a")] public string AvatarId;
            
            [Json("b")] public bool BuyBlackMarketItem;
        }
    }
}
