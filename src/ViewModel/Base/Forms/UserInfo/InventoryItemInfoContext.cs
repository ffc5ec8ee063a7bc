/*
 * Drives the detail view of one inventory item. Set stores the item id and callbacks and marks the
 * context dirty. Refresh then reads the user's inventory and the static slot data to decide which
 * buttons, progress values and level warnings to show, and which active slot a Use or Replace
 * would target. While the item sits in temporary storage or is under construction,
 * RefreshOnNormalized updates the countdown or the progress text and boost price on each tick, and
 * stops and calls the finish callback once time runs out. The On* handlers check state cached by
 * the last Refresh, then run inventory commands or open popups, forms or message boxes.
 */
using System;
using System.Linq;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Inventory.Commands;
using Assets.Model.Base.Gameplay.Inventory.Data;
using Assets.Model.Base.Gameplay.Shop.Commands;
using Assets.Model.Gameplay.Shop.Commands;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Common.Navigation;
using Assets.ViewModel.Base.Forms.Boost;
using Assets.ViewModel.Forms.Boost;
using Assets.ViewModel.Base.Popups;
using Assets.ViewModel.Popups;
using Assets.Model;
using Assets.Model.Common.Misc;
using DateFormatModes = Assets.ViewModel.Base.Common.Misc.DateFormatModes;
using MiniBankHelper = Assets.ViewModel.Base.Common.Misc.MiniBankHelper;

namespace Assets.ViewModel.Base.Forms.UserInfo
{
    public class InventoryItemInfoContext : RefreshableContext
    {
        /// <summary>
        /// Id of the shown item, set by Set and read by every handler.
        /// </summary>
        private long _artifactId;

        /// <summary>
        /// Active slot that Use or Replace moves into: the active slot already holding this item,
        /// or the slot of an equipped item of the same group, or null when there is neither.
        /// </summary>
        private int? _targetActiveSlotId;
        private long? _sameGroupItemId;

        /// <summary>
        /// Flags cached by Refresh, which the handlers check without reading the user again.
        /// </summary>
        private bool _userHasEnoughLevel;
        private bool _upgrageDenied;
        private bool _powderingDenied;
        /// <summary>
        /// Stays false until Set is called, and Refresh does nothing while it is false.
        /// </summary>
        private bool _inited;

        private Resources _boostCost;
        private UserRef<SceneObject> _item;
        /// <summary>
        /// Invoked only when a boost purchase command reports success.
        /// </summary>
        private Action _boosted;

        /// <summary>
        /// Called after most actions and when a countdown or construction ends.
        /// </summary>
        private Action _onActionFinished;


        /// <summary>
        /// InventoryItemInfo describes the shown item. CurrentInventoryItemInfo describes the
        /// equipped item of the same group and is filled only when ShowSameGroupPutOnItem is true.
        /// </summary>
        public readonly InventoryItemGeneralInfoContext InventoryItemInfo = new InventoryItemGeneralInfoContext();
        public readonly InventoryItemGeneralInfoContext CurrentInventoryItemInfo = new InventoryItemGeneralInfoContext();

        public readonly BoolProperty ShowUseButton = new BoolProperty();
        public readonly BoolProperty ShowTakeOffButton = new BoolProperty();
        public readonly BoolProperty ShowUpgradeButton = new BoolProperty();
        public readonly BoolProperty ShowDestroyButton = new BoolProperty();
        public readonly BoolProperty ShowBoostButton = new BoolProperty();

        public readonly BoolProperty ShowMoveButton = new BoolProperty();

        public readonly BoolProperty ShowProgress = new BoolProperty();
        public readonly BoolProperty CanItemBeEquiped = new BoolProperty();

        public readonly FloatProperty Progress = new FloatProperty();
        public readonly FloatProperty Time = new FloatProperty();

        public readonly StringProperty LowLevelText = new StringProperty();
        public readonly StringProperty TemporaryTimer = new StringProperty();

        public readonly StringProperty ProgressText = new StringProperty();

        public readonly StringProperty InventoryItem = new StringProperty();

        public readonly StringProperty BoostText = new StringProperty();
        public readonly StringProperty BoostCost = new StringProperty();

        public readonly BoolProperty ForceBoost = new BoolProperty();
        public readonly IntProperty FreeBoostindicator = new IntProperty();

        public readonly BoolProperty ShowSameGroupPutOnItem = new BoolProperty();

        /// <summary>
        /// Inventory changes cause Refresh to run again.
        /// </summary>
        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Inventory.OnInventoryChanged);
        }

        /// <summary>
        /// Stores the target item and the callbacks, then marks the context dirty so that Refresh
        /// rebuilds the view from this item.
        /// </summary>
        public void Set(long itemId, Action onBoosted, Action onActionFinished)
        {
            _artifactId = itemId;
            _inited = true;
            _boosted = onBoosted;
            _onActionFinished = onActionFinished;
            MarkAsDirty();
        }

        protected override void Refresh(UserReadContext user)
        {
            if (!_inited)
                return;

            var item = user.Inventory.GetInventoryItem(_artifactId);
            // If the item is not found, every property keeps its previous value.
            if (item == null) return;

            _item = UserRef.Make(user, item);

            var slot = user.Inventory.GetSlotByInventoryItemId(item.Id);
            var slotInfo = StaticData.Current.InventoryData.InventorySlots
                .FirstOrDefault(s => s.Id == slot.Id);

            // An item whose slot has no static description leaves the view unchanged.
            if (slotInfo == null) return;

            _userHasEnoughLevel = item.InventoryItemInfo.MinUserLevel <= user.Experience.Level;
            // An upgrade is refused while any item is being upgraded, and a destruction is refused
            // while any item is being destroyed.
            _upgrageDenied = user.Inventory.Items.Any(i => i.InProgress && !i.ConstructionInfo.IsDestruction);
            _powderingDenied = user.Inventory.Items.Any(i => i.InProgress && i.ConstructionInfo.IsDestruction);

            // This is the negation of _userHasEnoughLevel. For example, MinUserLevel 10 at user
            // level 8 sets highLevel and shows the target-level text.
            var highLevel = user.Experience.Level < item.InventoryItemInfo.MinUserLevel;

            LowLevelText.Set(!highLevel
                ? string.Empty
                : Localizer.Instance.Localize("forms-formHero_inventoryControlDescription_targetLevel",
                    item.InventoryItemInfo.MinUserLevel));

            var isActiveSlot = slotInfo.Kind == InventorySlotKind.Active;
            var isTempStorage = slotInfo.Kind == InventorySlotKind.TempStorage;

            ShowMoveButton.Set(isTempStorage);
            // Items in temporary storage need per-tick updates for their expiry countdown.
            if (isTempStorage)
            {
                Subscriber.EnableOnNormalized(user);
            }
            else
            {
                Subscriber.DisableOnNormalized();
            }

            // Level < MaxLevel - 1 hides the upgrade button one level before MaxLevel. With
            // MaxLevel 5, it shows at level 3 and hides from level 4 on.
            ShowUpgradeButton.Set(!item.InProgress && item.Level < item.MaxLevel - 1 && !isTempStorage);
            ShowDestroyButton.Set(!item.InProgress && slotInfo.Kind == InventorySlotKind.Storage);
            ShowTakeOffButton.Set(isActiveSlot);
            ShowUseButton.Set(!isActiveSlot && !item.ConstructionInfo.IsDestruction);

            ShowBoostButton.Set(item.InProgress);
            ShowProgress.Set(item.InProgress);
            CanItemBeEquiped.Set(!item.InProgress && !highLevel);

            // An item under construction needs progress values, per-tick updates and a boost
            // price.
            if (item.InProgress)
            {
                SetProgress(item);
                Subscriber.EnableOnNormalized(user);

                SetBoostData(user, item);
            }

            var activeSlot = user.Inventory.GetActiveSlot(_artifactId);
            if (activeSlot != null)
            {
                _targetActiveSlotId = activeSlot.Id;
            }
            else
            {
                _targetActiveSlotId = null;
            }

            InventoryItem.Set(item.TypeId);

            InventoryItemInfo.Set(user, _artifactId);

            var sameGroupActiveSlot = false;
            // When no active slot holds the item, look for an equipped item of the same group. If
            // one exists and is a different item, its slot becomes the target and the view offers
            // a Replace.
            if (_targetActiveSlotId == null && !isTempStorage)
            {
                _sameGroupItemId = user.Inventory.GetSameGroupActiveItemId(item);
                sameGroupActiveSlot = _sameGroupItemId.HasValue && _sameGroupItemId.Value != item.Id && !isActiveSlot;

                if (sameGroupActiveSlot)
                {
                    CurrentInventoryItemInfo.Set(user, _sameGroupItemId.Value);

                    activeSlot = user.Inventory.GetSlotByInventoryItemId(_sameGroupItemId.Value);
                    _targetActiveSlotId = activeSlot?.Id;
                }
            }

            ShowSameGroupPutOnItem.Set(sameGroupActiveSlot);
        }

        /// <summary>
        /// Progress arrives as a percentage and is scaled to 0..1, so 57 becomes 0.57. A null
        /// progress or null time leaves the matching property unchanged.
        /// </summary>
        private void SetProgress(SceneObject item)
        {
            if (item.ConstructionInfo.Progress != null)
            {
                var progress = (int) item.ConstructionInfo.Progress;
                Progress.Set(progress/100f);
            }
            if (item.ConstructionInfo.LeftTime != null)
            {
                var left = (TimeSpan) item.ConstructionInfo.LeftTime;
                Time.Set((float) left.TotalSeconds);
            }
        }

        /// <summary>
        /// Runs on each normalization tick while enabled. _item is null when Refresh never found a
        /// valid item, and in that case the ticks are switched off.
        /// </summary>
        protected override void RefreshOnNormalized(UserReadContext user)
        {
            if (_item.IsNull)
            {
                Subscriber.DisableOnNormalized();
                return;
            }
            var item = _item.Get(user);
            if (ShowMoveButton)
            {
                var days = AppModel.Settings.Features.Inventory.StorageTime;
                // Expiry is IssueTime plus the configured storage duration, and the remaining time
                // is measured against the user's normalization clock.
                var leftTime = item.InventoryItemInfo.IssueTime.Add(days) - user.Normalization.Time;

                if (leftTime.TotalSeconds > 0)
                {
                    TemporaryTimer.Set(FormatHelper.GetDateTimeString(leftTime, DateFormatModes.ThreeValues));
                }
                else
                {
                    // Once the countdown reaches zero, the ticks stop and the owner is notified.
                    Subscriber.DisableOnNormalized();
                    OnActionFinished();
                }
            }
            else
            {
                // The boost price is re-read on each tick along with the remaining-time text. When
                // construction ends, the ticks stop and the owner is notified.
                if (item.InProgress && item.ConstructionInfo.LeftTime != null)
                {
                    SetBoostData(user, item);
                    ProgressText.Set(FormatHelper.GetDateTimeString((TimeSpan) item.ConstructionInfo.LeftTime, DateFormatModes.Full));
                }
                else
                {
                    Subscriber.DisableOnNormalized();
                    OnActionFinished();
                }
            }
        }

        /// <summary>
        /// A null price leaves every boost property untouched. A gold cost that truncates to 0
        /// counts as a free boost. Otherwise ForceBoost is true when the user has bought no
        /// time-boost items; the boost text is then empty, and OnBoost goes to the purchase check
        /// instead of the boost form.
        /// </summary>
        private void SetBoostData(UserReadContext user, SceneObject item)
        {
            _boostCost = user.Shop.GetInstantObjectBoostPrice(item);
            if (_boostCost != null)
            {
                // The cast truncates, so a GoldMoney of 0.4 counts as free, and the "F0" format
                // also displays it as "0".
                FreeBoostindicator.Set((int) _boostCost.GoldMoney == 0 ? 1 : 0);
                ForceBoost.Set(
                    !BoostsHelper.HasTimeBoostItems(user.BlackMarket.BoughtItems) &&
                    !(FreeBoostindicator == 1));
                BoostCost.Set(_boostCost.GoldMoney.ToString("F0"));
                if ((int) _boostCost.GoldMoney == 0)
                {
                    BoostText.Set(Localizer.Instance.Localize("forms-techInfo-freeBoost"));
                }
                else
                {
                    BoostText.Set(!ForceBoost
                        ? Localizer.Instance.Localize("forms-techInfo-boost")
                        : string.Empty);
                }
            }
        }

        /// <summary>
        /// Returns true when the action must be refused: when there is no item, or when the item is
        /// in progress, which also shows an alert.
        /// </summary>
        private static bool CheckItemInProgress(UserReadContext user, UserRef<SceneObject> itemRef)
        {
            if (itemRef.IsNull)
                return true;

            if (!itemRef.Get(user).InProgress)
                return false;

            AppViewModel.Dialogs.OpenMessageBox(
                Localizer.Instance.Localize("forms-formHero_inventoryControlDescription_alert_cannotUseItemInProgress"),
                DialogResult.Ok, true, null, null, null, false,
                ButtonColor.Red
                );

            return true;
        }

        private void OnActionFinished()
        {
            if (_onActionFinished != null)
            {
                _onActionFinished();
            }
        }

        /// <summary>
        /// Reads the user only for the in-progress check, since the target slot and level flag come
        /// from the last Refresh. The checks run in order, and only the first failure is reported.
        /// </summary>
        private static bool ValidateItemUsage(UserRef<SceneObject> item, int? targetActiveSlotId,
            bool userHasEnoughLevel)
        {
            using (var user = AppModel.ReadUser())
            {
                if (CheckItemInProgress(user, item))
                    return false;
            }


            if (targetActiveSlotId == null)
            {
                AppViewModel.Dialogs.OpenMessageBox(
                    Localizer.Instance.Localize("forms-formHero_inventoryControlDescription_alertPutItem"),
                    DialogResult.Ok, true, null, null, null, false,
                    ButtonColor.Red
                    );
                return false;
            }
            if (!userHasEnoughLevel)
            {
                AppViewModel.Dialogs.OpenMessageBox(
                    Localizer.Instance.Localize("forms-formHero_inventoryItem_needAboveLevel"),
                    DialogResult.Ok, true, null, null, null, false,
                    ButtonColor.Red
                    );
                return false;
            }
            return true;
        }

        public void OnReplace()
        {
            if (_sameGroupItemId == null || !ValidateItemUsage(_item, _targetActiveSlotId, _userHasEnoughLevel)) return;

            // Swaps the equipped same-group item with this one, with both ids cast to int for the
            // command.
            var cmd = new SwapInventoryItemsCmd((int) _sameGroupItemId.Value, (int) _artifactId);
            cmd.BlockUi().Execute();
            OnActionFinished();
        }

        public void OnUse()
        {
            if (!ValidateItemUsage(_item, _targetActiveSlotId, _userHasEnoughLevel) || _targetActiveSlotId == null)
                return;

            // The waiting view stays blocked from the start of the command until it finishes.
            var cmd = new MoveInventoryItemToActiveSlotCmd(_artifactId, _targetActiveSlotId.Value);
            cmd.IfStarting(cmd1 => AppViewModel.WaitingView.SetWaitingView(UserEditState.Blocked))
                .IfFinished(cmd1 => AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked)).Execute();
            OnActionFinished();
        }

        /// <summary>
        /// When no storage slot is free, the alert depends on locked slots: with locked slots it
        /// shows the remove-item text, otherwise the no-slots text. OnActionFinished runs in both
        /// branches.
        /// </summary>
        public void OnTakeOff()
        {
            int? storageSlot;
            bool hasLockedSlots;
            using (var user = AppModel.ReadUser())
            {
                storageSlot = user.Inventory.GetFreeStorageSlotId();
                hasLockedSlots = user.Inventory.HasLockedSlots();
            }

            if (storageSlot == null)
            {
                AppViewModel.Dialogs.OpenMessageBox(
                    Localizer.Instance.Localize(!hasLockedSlots
                        ? "forms-formHero_inventoryControlDescription_noSlotsInStoreAlert"
                        : "forms-formHero_inventoryControlDescription_alertRemoveItem"),
                    DialogResult.Ok, true, null, null, null, false,
                    ButtonColor.Red
                    );
            }
            else
            {
                var cmd = new MoveInventoryItemFromActiveSlotCmd(_artifactId, storageSlot.Value);
                cmd.BlockUi().Execute();
            }
            OnActionFinished();
        }

        public void OnUpgrade()
        {
            if (_upgrageDenied)
            {
                AppViewModel.Dialogs.OpenMessageBox(
                    Localizer.Instance.Localize("forms-formHero_upgradeItemLimit"),
                    DialogResult.Ok, true, null, null, null, false,
                    ButtonColor.Red
                    );
                OnActionFinished();
                return;
            }

            // Upgrade and destroy share one confirmation popup, told apart by IsPowdering, and
            // hand it OnActionFinished to call.
            AppViewModel.Popups.Open(
                PopupType.InventoryActionConfirmationPopup,
                new InventoryActionConfirmationPopupContext.State
                {
                    ItemId = _artifactId,
                    IsPowdering = false,
                    OnActionFinished = OnActionFinished
                });
        }

        public void OnDestroy()
        {
            if (_powderingDenied)
            {
                AppViewModel.Dialogs.OpenMessageBox(
                    Localizer.Instance.Localize("forms-formHero_powderItemLimit"),
                    DialogResult.Ok, true, null, null, null, false,
                    ButtonColor.Red
                );
                OnActionFinished();
                return;
            }

            AppViewModel.Popups.Open(
                PopupType.InventoryActionConfirmationPopup,
                new InventoryActionConfirmationPopupContext.State
                {
                    ItemId = _artifactId,
                    IsPowdering = true,
                    OnActionFinished = OnActionFinished
                });
        }

        /// <summary>
        /// A free boost is bought at once. A paid boost either opens the boost form or, when
        /// ForceBoost is set, runs a purchase check that calls action on confirmation. In both paid
        /// paths OnActionFinished runs right away, and the command calls it again when it finishes.
        /// </summary>
        public void OnBoost()
        {
            Action action = () =>
            {
                // The command blocks the waiting view while it runs, and _boosted runs only on
                // success.
                new BuyInventoryBoostCmd(_item)
                    .IfStarting(cmd => AppViewModel.WaitingView.SetWaitingView(UserEditState.Blocked))
                    .IfFinished(md =>
                    {
                        AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked);
                        OnActionFinished();
                    })
                    .IfOk(cmd =>
                    {
                        if (_boosted != null)
                        {
                            _boosted();
                        }
                    })
                    .Execute();
            };
            if (FreeBoostindicator == 1)
            {
                action();
            }
            else
            {
                if (!ForceBoost)
                {
                    AppViewModel.Forms.Open(FormType.BoostForm, new BoostContext.State(_item));
                }
                else
                {
                    MiniBankHelper.ValidatePurchase(new MiniBankHelper.Params
                    {
                        Price = _boostCost,
                        OnOkCallback = action
                    });
                }
                OnActionFinished();
            }
        }

        /// <summary>
        /// Unlike OnTakeOff, this runs the command without BlockUi and shows the remove-item alert
        /// whenever storage is full.
        /// </summary>
        public void OnMoveToStore()
        {
            int? storageSlot;
            using (var user = AppModel.ReadUser())
            {
                storageSlot = user.Inventory.GetFreeStorageSlotId();
            }

            if (storageSlot == null)
            {
                AppViewModel.Dialogs.OpenMessageBox(
                    Localizer.Instance.Localize("forms-formHero_inventoryControlDescription_alertRemoveItem"),
                    DialogResult.Ok, true, null, null, null, false,
                    ButtonColor.Red
                    );
            }
            else
            {
                var cmd = new MoveInventoryItemToStorageSlotCmd(_artifactId, storageSlot.Value);
                cmd.Execute();
            }
            OnActionFinished();
        }
    }
}
