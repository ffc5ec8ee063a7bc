/*
 * Presents one VIP or miscellaneous black-market item and handles buying and using it. Refresh
 * syncs the amount with the owned Count and calls SetParameters, which derives flags, icon index,
 * texts and use-button visibility from whichever data block the item carries. The slider feeds
 * SelectedAmount, which UseItem sends with the activate command before resetting it to 1. BuyItem
 * refuses an activator while VIP status is active and otherwise confirms, then sends a one-unit
 * buy command. VipItemsHelper is a separate static helper that sends the player to the owned-items
 * or black-market VIP category depending on whether an activator item is held.
 */
using System;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Commands;
using Assets.Model.Gameplay.Shop.BlackMarket.Commands;
using Assets.Model.Gameplay.Skills.Commands;
using Assets.Model.Network.GameServer;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Common.Navigation;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Base.Forms.MyItems;
using Assets.ViewModel.Base.Popups;
using Assets.ViewModel.Popups;
using Assets.Model.Common.Misc;

namespace Assets.ViewModel.Base.Forms.BlackMarket.VIPItems
{
    public class BlackMarketVipItemContext : BlackMarketItemBaseContext
    {
        public readonly BoolProperty IsActivator = new BoolProperty();
        public readonly BoolProperty IsVipPoint = new BoolProperty();
        public readonly BoolProperty IsMiscItem = new BoolProperty();
        public readonly IntProperty VipIconIndex = new IntProperty();
        public readonly StringProperty BuyButtonText = new StringProperty();
        public readonly StringProperty ActivationTime = new StringProperty();
        public readonly StringProperty PointsQuantity = new StringProperty();
        public readonly StringProperty Description = new StringProperty();
        public readonly BoolProperty ShowDescription = new BoolProperty();        
        public readonly SliderControlContext Slider = new SliderControlContext();

        /// <summary>
        /// Quantity used by UseItem; OnSelectionChanged keeps it at least 1, and UseItem resets it
        /// to 1 after each activation.
        /// </summary>
        protected int SelectedAmount = 1;

        public override void Set(Parameters value)
        {
            base.Set(value);
            // The slider is set from Amount as soon as new parameters arrive, not only on refresh.
            Slider.Set(Amount.Value);
        }

        protected virtual void SetParameters(UserReadContext user)
        {
            Name.Set(BaseItem.Name);
            IsActivator.Set(BaseItem.VipActivatorData != null);
			IsVipPoint.Set(BaseItem.VipPointsData != null);
			// Sector update, construction worker and skill discard items all count as
			// miscellaneous items.
			IsMiscItem.Set(BaseItem.UpdateSectorData != null || BaseItem.ConstructionWorkersData != null || BaseItem.DiscardSkillsData != null);
            BuyButtonText.SetLocalizedValue(BaseItem.VipActivatorData != null ? "forms-blackMarket-items-buttonBuyAndUse" : "forms-blackMarket-items-buttonBuy");
            bool isUsableMiscItem = false;
            // The checks run in a fixed order, so an item carrying several data blocks takes the
            // first match: activator, then points, sector update, skill discard, construction
            // workers.
            if (BaseItem.VipActivatorData != null)
            {
                VipIconIndex.Set(GetActivatorIconIndex());
                isUsableMiscItem = true;
                ActivationTime.Set(BlackMarketItemHelper.GetUsualPeriodString(TimeSpan.FromSeconds(BaseItem.VipActivatorData.DurationSeconds)));
			}
            else if (BaseItem.VipPointsData != null)
            {
                isUsableMiscItem = true;
                PointsQuantity.Set(BaseItem.VipPointsData.Points);
                // Points items derive their icon from the item id, so id 602 gives index 2;
                // sector-update items do the same with an offset of 900.
                VipIconIndex.Set(BaseItem.Id - 600);
			}
            else if (BaseItem.UpdateSectorData != null)
            {
                VipIconIndex.Set(BaseItem.Id - 900);
			}
            else if (BaseItem.DiscardSkillsData != null)
            {
                VipIconIndex.Set(3);
			}
            else if (BaseItem.ConstructionWorkersData != null)
            {
                // Construction workers are usable only when owned and MaxCount exceeds
                // AvailableCount; for example, max 3 with 2 available and a count of 1 allows use.
                isUsableMiscItem = Count > 0 && user.Workers.MaxCount > user.Workers.AvailableCount;
                VipIconIndex.Set(4);
                // The worker description is shown only when the item is not being viewed as the
                // player's own item.
                ShowDescription.Set(!IsOwnItem);
                Description.SetLocalizedValue("items-constructionWorker-description");
                ActivationTime.Set(BlackMarketItemHelper.GetUsualPeriodString(TimeSpan.FromSeconds(BaseItem.ConstructionWorkersData.Duration.TotalSeconds)));
            }
            // Every path ends here, so the use button's visibility is rewritten on each call;
            // sector-update and skill-discard items leave it hidden.
            StorageUseButtonVisibility.Set(isUsableMiscItem);
            Slider.Set(Amount.Value);
        }

        protected override void Refresh(UserReadContext user)
        {
            // The amount is updated from the owned count before the parameters and slider are
            // rebuilt.
            SetAmount(Count);
			SetParameters(user);
            // For construction-worker items the use button ends up with the same worker-slot
            // condition that SetParameters computes.
            if (BaseItem.ConstructionWorkersData != null)
                StorageUseButtonVisibility.Set(Count > 0 && user.Workers.MaxCount > user.Workers.AvailableCount);
        }

        protected override void Subscribe(UserReadContext user)
        {
            Slider.OnSelectedValueChanged += OnSelectionChanged;
        }

        /// <summary>
        /// Maps the activator duration in seconds to an icon: 30 minutes to 0, 1 hour to 1, 1 day
        /// to 2, 2 days to 3, 7 days to 4, 30 days to 5; any other duration falls back to 0.
        /// </summary>
        protected int GetActivatorIconIndex()
        {
            switch (Convert.ToInt32(BaseItem.VipActivatorData.DurationSeconds))
            {
                case 30 * 60:
                    return 0;
                case 60 * 60:
                    return 1;
                case 24 * 60 * 60:
                    return 2;
                case 2 * 24 * 60 * 60:
                    return 3;
                case 7 * 24 * 60 * 60:
                    return 4;
                case 30 * 24 * 60 * 60:
                    return 5;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Clears the pending skill discard list in an edit scope, then marks the context dirty.
        /// </summary>
        protected void OnSkillsDiscardFinished()
        {
            using (var edit = AppModel.EditUserOrUseCurrent())
            {
                edit.Skills.SkillsToDiscard.Clear();
            }
			MarkAsDirty();
        }

        protected override void BuyItem()
        {
            bool vipStatusActive;
            // The VIP state is read in a short read scope that ends before any dialog or popup
            // opens.
            using (var user = AppModel.ReadUserOrUseCurrent())
                vipStatusActive = user.Vip.ActiveState != null;
            // Buying an activator while a VIP status is running only shows a message and starts no
            // purchase.
            if (IsActivator && vipStatusActive)
            {
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-blackMarket-buyVipActivator-message-activationInProgress"), DialogResult.Ok, true, null, null, null, false, ButtonColor.Red);
            }
            else
            {
                OpenBuyingConfirmationPopup(ExcecuteBuyCommand);
			}
        }

        private void ExcecuteBuyCommand()
        {
            // Purchases always use a quantity of 1. For activators the context is marked dirty as
            // soon as the command starts, without waiting for its result.
            var buyCmd = new BuyBlackMarketItemCmd(BaseItem.Id, IsActivator, 1);
            buyCmd.IfStarting((cmd) =>
            {
                if (IsActivator)
                    MarkAsDirty();
            });
			buyCmd.Execute();
		}

        protected override void UseItem()
        {
            // Skill discard items send the pending SkillsToDiscard list with the UI blocked, and
            // the list is cleared only on success.
            if (BaseItem.DiscardSkillsData != null)
            {
                using (var edit = AppModel.EditUserOrUseCurrent())
                {
                    var listWithSevenSkill = new DiscardPointsByItemCmd(edit.Skills.SkillsToDiscard);
                    listWithSevenSkill.BlockUi().IfOk(OnSkillsDiscardFinished).Execute();
                }
            }
            else
            {
                // Other items are activated with the slider amount; SelectedAmount is reset right
                // after Execute, not on the command's result.
                var userCmd = new ActivateBlackMarketItemCmd(ItemId, SelectedAmount);
                userCmd.IfOk(cmd => MarkAsDirty()).Execute();
                SelectedAmount = 1;
            }
        }

        private void OnSelectionChanged(int itemsAmount)
        {
            // Zero or negative slider values are clamped to 1.
            SelectedAmount = itemsAmount <= 1 ? 1 : itemsAmount;
        }
    }

    static class VipItemsHelper
    {
        public static void OpenBlackMarket(bool vipExist)
        {
            // If the player holds an activator item, the owned-items form opens on the VIP
            // category; otherwise the black market opens on it.
            if (vipExist)
                AppViewModel.Forms.Open(FormType.MyItemsForm, new MyItemsBaseContext.State(Categories.VipItems));
            else
                AppViewModel.Forms.Open(FormType.BlackMarketForm, new BlackMarketBaseContext.State(Categories.VipItems));
        }

        public static void ActivateStatusHandler(bool vipStatusActive)
        {
            bool vipActivatorBonusExist;
            // Whether the user holds a VIP activator item decides both the dialog button label and
            // where the player is sent.
            using (var user = AppModel.ReadUser())
            {
                vipActivatorBonusExist = user.BlackMarket.HasVipActivatorItem();
            }
            if (vipStatusActive)
            {
                // Without an activator item the extra button label is empty, and pressing OK only
                // closes the message.
                string submitButtonLabel = !vipActivatorBonusExist ? string.Empty :
                    Localizer.Instance.Localize("forms-vipStatus-statusActiveExplanationAlertText-MyItemsButtonLabel");
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-vipStatus-statusActiveExplanationAlertText"), DialogResult.Ok, true, (result) =>
                {
                    if (result == DialogResult.Ok)
                    {
                        if (vipActivatorBonusExist)
                            AppViewModel.Forms.Open(FormType.MyItemsForm, new Forms.MyItems.MyItemsBaseContext.State(Categories.VipItems));
                    }
                }, null, submitButtonLabel, false, ButtonColor.Red);
            }
            else
            {
                // With no active VIP status, no message is shown and the player goes straight to
                // the form that fits the activator check.
                OpenBlackMarket(vipActivatorBonusExist);
            }
        }
    }
}
