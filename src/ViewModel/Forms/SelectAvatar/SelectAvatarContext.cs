/*
 * A form for choosing an avatar. It lists one item per avatar icon from index 3 upward, highlights
 * the selection, and shows the price, name and stock of black-market entry 901, which is used for
 * a change. Refresh parses the user's current avatar as an index and selects it. Using the
 * selection sends SetAvatarCmd once a held item or a passed money check allows it; on success the
 * form returns to the previous one and shows a confirmation.
 */
using System;
using System.Collections.Generic;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.SectorScene;
using Assets.Model.Gameplay.Static;
using Assets.Model.Network.GameServer;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Popups;
using Assets.Views.Controls.Helpers;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;

namespace Assets.ViewModel.Forms.SelectAvatar
{
    public class SelectAvatarContext : FormContext<SelectAvatarContext.State>
    {
        public readonly Collection<SelectAvatarItemContext> Avatars = new Collection<SelectAvatarItemContext>();
        public readonly BoolProperty IsBought = new BoolProperty();
        public readonly StringProperty Name = new StringProperty();
        public readonly StringProperty AmountInStock = new StringProperty();
        public readonly LongProperty Price = new LongProperty();
        /// <summary>
        /// The avatar index the user had at the last Refresh, or -1 if it was missing or not
        /// numeric; OnUseItem compares the selection against it.
        /// </summary>
        private int _currentAvatarIndex;
        private bool _isInit = true;

        protected override void Initialize(UserReadContext user)
        {
            TitleText.SetLocalizedValue("forms-selectAvatar-title");
            Set();
        }

        public SelectAvatarContext Set()
        {
            if (_isInit)
            {
                var items = new List<SelectAvatarItemContext>();
                int maxAvatarsCount = GlobalSpriteNamesList.GetIconsNames(GlobalSpriteNamesList.IconsListType.Avatars).Count;
                // Indices below 3 are never offered, and with fewer than 4 icons the list is
                // empty.
                for (int avatarIndex = 3; avatarIndex < maxAvatarsCount; avatarIndex++)
                {
                    var item = new SelectAvatarItemContext();
                    item.Set(avatarIndex, false);
                    // Each item reports its index here on click, so the highlight changes at once
                    // without a Refresh.
                    item.OnItemClick += AvatarChanged;
                    items.Add(item);
                }
                Avatars.Set(items);
                _isInit = false;
            }
            return this;
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Sector.OnUserInfoChanged);
        }

        protected override void Refresh(UserReadContext user)
        {
            if (!AppModel.IsActive)
                throw new InvalidOperationException("Cannot init SelectAvatar without StaticData");
            CheckEmptyState();
            SetChangeAvatarItemData(user);
            int currentAvatarIndex;
            string currentAvatar = user.Sector.Avatar;
            // A null or non-numeric avatar becomes -1, which matches no item, so nothing is
            // highlighted.
            if (currentAvatar == null || !int.TryParse(currentAvatar, out currentAvatarIndex))
                currentAvatarIndex = -1;
            _currentAvatarIndex = currentAvatarIndex;
            // Every Refresh resets the selection to the current avatar, which drops an unsaved
            // choice whenever user info changes.
            AvatarChanged(currentAvatarIndex);
        }

        private void AvatarChanged(int index)
        {
            CurrentState.SelectedAvatarIndex = index;
            foreach (SelectAvatarItemContext item in Avatars)
            {
                item.ItemSelected.Set(index == item.Index);
            }
        }

        private void SetChangeAvatarItemData(UserReadContext user)
        {
            // If entry 901 is missing, the price, name and stock keep their earlier values.
            BlackMarketItem soldAvatar = StaticData.Current.BlackMarketData.GetType(901);
            if (soldAvatar == null) return;
            Price.Set(soldAvatar.Price.GoldMoney);
            Name.Set(soldAvatar.Name);
            int itemsCount = user.BlackMarket.GetItemsCount(soldAvatar.Id);
            AmountInStock.Set(Localizer.Instance.Localize("forms-blackMarket-items-inStock", itemsCount));
            IsBought.Set(itemsCount > 0);
        }

        public void OnUseItem()
        {
            if (!AppModel.IsActive)
                return;

            // Picking the avatar already in use, or leaving nothing picked when none is set (both
            // -1), only shows an alert.
            if (CurrentState.SelectedAvatarIndex == _currentAvatarIndex)
            {
                AppViewModel.Popups.Open(PopupType.AlertPopup, new AlertPopupContext.State { Buttons = DialogResult.Ok, IsCancellable = true, Message = Localizer.Instance.Localize(_currentAvatarIndex != -1 ? "popup-selectAvatar-avatarIsAlreadyUsed" : "popup-selectAvatar-avatarNotSelected") });
                return;
            }

            BlackMarketItem soldAvatar = StaticData.Current.BlackMarketData.GetType(901);
            if (soldAvatar == null)
                return;
            // Holding an item skips the money check; otherwise the command runs only when
            // MiniBankHelper.CheckAndOpen returns true for the price.
            bool skipBuyingAttr = IsBought || MiniBankHelper.CheckAndOpen(soldAvatar.Price);
            if (skipBuyingAttr)
            {
                // The second argument is true exactly when the user holds no item.
                new SetAvatarCmd(CurrentState.SelectedAvatarIndex.ToString(), !IsBought).IfStarting(
                    cmd =>
                    {
                        MarkAsDirty();
                    })
                    .IfOk(cmd => 
                    { 
                        AppViewModel.Forms.OpenPrevious(); 
                        AppViewModel.Popups.Open(PopupType.AlertPopup, new AlertPopupContext.State{Buttons = DialogResult.Ok, IsCancellable = true, Message = Localizer.Instance.Localize("popup-changeAvatar-ok")});
                    })
                    .Execute();
            }
        }

        public void OnBuyButtonClick()
        {
            OnUseItem();
        }

        public class State
        {
            /// <summary>
            /// -1 means no avatar is selected.
            /// </summary>
            public int SelectedAvatarIndex = -1;
        }
    }
}
