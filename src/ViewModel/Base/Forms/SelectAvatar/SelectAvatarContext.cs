/*
 * Drives the avatar picker. Each refresh reads the black-market item of type 901 to show its
 * price, name and stock, then rebuilds the avatar list from static data and highlights the user's
 * current avatar. Item clicks go through AvatarChanged, which moves the highlight and remembers
 * the picked index. OnUseItem compares that index with the user's current one. It then either
 * spends an owned item straight away or first passes the price through MiniBankHelper, and both
 * paths end in SetAvatarCmd. IsForm, set in Initialize, decides whether the stock text is a
 * localized phrase or a bare count.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Base.Common;
using Assets.Model.Common;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common;
using Assets.Model.Base.Gameplay.SectorScene;
using Assets.Model.Gameplay.SectorScene;
using Assets.Model.Base.Gameplay.Shop.BlackMarket;
using Assets.Model.Gameplay.Shop.BlackMarket;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.Model.Base.Gameplay.Static.Data;
using Assets.Model.Gameplay.Static.Data;
using Assets.Model.Network.GameServer;
using Assets.ViewModel.Base.Common;
using Assets.ViewModel.Common;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Base.Popups;
using Assets.ViewModel.Popups;
using Assets.ViewModel.Base.Forms.SelectAvatar;
using Assets.Model.Common.Misc;
using MiniBankHelper = Assets.ViewModel.Base.Common.Misc.MiniBankHelper;

namespace Assets.ViewModel.Base.Forms.SelectAvatar
{
    public class SelectAvatarContext : RefreshableContext
    {
        /// <summary>
        /// Rebuilt on every Refresh from GetAvatars; each item keeps its avatar index in
        /// SpriteIndex, which AvatarChanged compares against.
        /// </summary>
        public readonly Collection<SelectAvatarItemContext> Avatars = new Collection<SelectAvatarItemContext>();
        public readonly BoolProperty IsBought = new BoolProperty();
        public readonly StringProperty Name = new StringProperty();
        public readonly StringProperty AmountInStock = new StringProperty();
        public readonly LongProperty Price = new LongProperty();
        
        /// <summary>
        /// True here and false in SelectAvatarForHeroContext; its only effect is the format of
        /// AmountInStock.
        /// </summary>
        protected bool IsForm;
        /// <summary>
        /// Index from the last AvatarChanged call; Refresh resets it to the user's own avatar, so
        /// OnUseItem can tell whether a different one was picked.
        /// </summary>
        private int _selectedIndex;
        /// <summary>
        /// The user's current avatar parsed from sector data, or -1 when it is missing or not a
        /// number.
        /// </summary>
        private int _userAvatarIndex;

        public SelectAvatarContext() { }

        #region Base

        protected override void Initialize(UserReadContext user)
        {
            IsForm = true;
        }

        protected override void Subscribe(UserReadContext user)
        {
            // Refresh reruns when the user's sector info changes, so stock, price and the current
            // avatar stay in step.
            Subscriber.Enable(user.Sector.OnUserInfoChanged);
        }

        protected override void Refresh(UserReadContext user)
        {
            // Refresh reads BlackMarketData and AvatarInfosData, so it throws rather than run
            // before the model is active.
            if (!AppModel.IsActive)
                throw new InvalidOperationException("Cannot init SelectAvatar without StaticData");

            SetChangeAvatarItemData(user);

            SetAvatars();

            var userAvatar = user.Sector.Avatar;

            int avatarIndex;
            // The avatar is stored as a string: "7" gives 7, while null or "abc" gives -1, which
            // matches no item, so nothing is highlighted.
            if (userAvatar == null || !int.TryParse(userAvatar, out avatarIndex))
                avatarIndex = -1;
            _userAvatarIndex = avatarIndex;
            // Resets the highlight and _selectedIndex to the user's avatar, which discards any
            // earlier unconfirmed pick.
            AvatarChanged(avatarIndex);
        }

        #endregion // Base

        protected virtual void SetAvatars()
        {
            Avatars.Set(GetAvatars());
        }

        /// <summary>
        /// IsSelected is left false here; the highlight is applied afterwards when Refresh calls
        /// AvatarChanged.
        /// </summary>
        protected virtual IEnumerable<SelectAvatarItemContext.Params> GetAvatars()
        {
            return StaticData.Current.AvatarInfosData.Select(avatarInfo => new SelectAvatarItemContext.Params
            {
                AvatarIndex = avatarInfo.Index,
                Callback = AvatarChanged
            });
        }

        /// <summary>
        /// Used as each item's click callback; highlights the item whose SpriteIndex equals index
        /// and clears the rest.
        /// </summary>
        protected void AvatarChanged(int index)
        {
            foreach (var avatar in Avatars)
            {
                avatar.ItemSelected.Set(index == avatar.SpriteIndex.Value);
                _selectedIndex = index;
            }
        }

        private void SetChangeAvatarItemData(UserReadContext user)
        {
            var item = StaticData.Current.BlackMarketData.GetType(901);
            // With no item of this type, price, name and stock keep whatever values they already
            // had.
            if (item == null)
            {
                return;
            }

            Price.Set((long)item.GetPrice(user).GoldMoney);
            Name.Set(item.Name);
            var count = user.BlackMarket.GetItemsCount(item.Id);

            if (IsForm)
            {
                // Form mode wraps the count in localized in-stock text; the other mode shows the
                // number alone.
                AmountInStock.SetLocalizedValue("forms-blackMarket-items-inStock", count);
            }
            else
            {
                AmountInStock.Set(count);
            }
            // At least one owned item makes OnUseItem spend it without a purchase step.
            IsBought.Set(count > 0);
        }

        public void OnUseItem()
        {
            if (!AppModel.IsActive)
                return;

            // An equal index means either nothing was picked (-1) or the current avatar was picked
            // again; the user gets a message and no command is sent.
            if (_selectedIndex == _userAvatarIndex)
            {
                AppViewModel.Dialogs.OpenMessageBox(
                   Localizer.Instance.Localize((_selectedIndex == -1) ? "popup-selectAvatar-avatarNotSelected" : "popup-selectAvatar-avatarIsAlreadyUsed"),
                                DialogResult.Ok,
                                isCancellable:true,
                                buttonColor: ButtonColor.Red);

                return;
            }

            if (IsBought)
            {
                UseItem();
                return;
            }

            var item = StaticData.Current.BlackMarketData.GetType(901);
            if (item == null)
            {
                return;
            }

            Assets.Model.Gameplay.Common.Resources price;
            // The price is read from a short-lived user context that is disposed before the
            // purchase check runs.
            using (var user = AppModel.ReadUserOrUseCurrent())
                price = item.GetPrice(user);
            // UseItem runs only from the helper's OK callback, so the avatar command waits for the
            // purchase to be confirmed.
            MiniBankHelper.ValidatePurchase(new MiniBankHelper.Params
            {
                Price = price,
                OnOkCallback = UseItem
            });
        }

        private void UseItem()
        {
            // The index goes out as an invariant-culture string, the same form Refresh parses
            // back; the flag is true when the item is not in stock.
            var cmd = new SetAvatarCmd(_selectedIndex.ToString(CultureInfo.InvariantCulture), !IsBought);

            cmd.IfStarting(cmd1 =>
            {
                // Marks the context dirty as soon as the command starts, so stock and the current
                // avatar are re-read.
                MarkAsDirty();
            }).IfOk(cmd1 =>
            {
                // On success the previous form is reopened before the confirmation box is shown.
                AppViewModel.Forms.OpenPrevious();                                       
                AppViewModel.Dialogs.OpenMessageBox(
                   Localizer.Instance.Localize("popup-changeAvatar-ok"),
                                DialogResult.Ok,
                                isCancellable: true,
                                buttonColor: ButtonColor.Red);
            }).Execute();
        }

        /// <summary>
        /// The buy button follows the same checks as using the item.
        /// </summary>
        public void OnBuyButtonClick() { OnUseItem();}
    }
}
