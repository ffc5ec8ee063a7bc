/*
 * A view-model for a sealed inventory chest: Set stores the item id and close callback and marks
 * the context dirty, so that Refresh then reads the user's sealed data and fills the bindable
 * properties. Refresh works out the key type id, the rarity and name texts, the key count and
 * which action button to show. When the chest sits in a temporary storage slot, Refresh enables
 * the normalized-time subscription, and RefreshOnNormalized counts down the remaining storage
 * time. The On* handlers run inventory commands or open dialogs and popups. Each handler then
 * invokes the callback given to Set.
 */
namespace Assets.ViewModel.Base.Forms.UserInfo {
    using Assets.Model.Base;
    using Assets.Model;
    using Assets.Model.Common.Localization;
    using Assets.Model.Base.Gameplay;
    using Assets.Model.Gameplay;
    using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
    using Assets.Model.Base.Gameplay.Inventory.Commands;
    using Assets.Model.Base.Gameplay.Inventory.Data;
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
    using Assets.ViewModel.Base.Popups;
    using Assets.ViewModel.Popups;
    using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;

    /// <summary>
    /// Refresh does nothing until Set has been called, because _inited stays false and there is no
    /// item id to look up.
    /// </summary>
    public class InventoryChestInfoContext : RefreshableContext {
        private long _artifactId;
        private int _keyId;
        private bool _inited;
        /// <summary>
        /// Filled by Refresh. While it is null, RefreshOnNormalized turns its own subscription off.
        /// </summary>
        private UserRef<Assets.Model.Gameplay.Common.SceneObjects.SceneObject> _item;
        /// <summary>
        /// Optional. OnActionFinished skips the call when it is null.
        /// </summary>
        private System.Action _onActionFinished;
        public readonly BoolProperty ShowOpenButton = new BoolProperty();
        public readonly BoolProperty ShowByButton = new BoolProperty();
        public readonly BoolProperty ShowMoveButton = new BoolProperty();
        public readonly IntProperty ChestRace = new IntProperty();
        public readonly IntProperty KeyRace = new IntProperty();
        public readonly IntProperty KeyRarity = new IntProperty();
        public readonly IntProperty RarityIndex = new IntProperty();
        public readonly IntProperty KeysQuantity = new IntProperty();
        public readonly StringProperty TemporaryTimer = new StringProperty();
        public readonly StringProperty Name = new StringProperty();
        public readonly StringProperty Rarity = new StringProperty();
        public readonly StringProperty ContainedItems = new StringProperty();
        public readonly Collection<InventoryAffectedTroopsItemContext> AffectedTroopsGroups = new Collection<InventoryAffectedTroopsItemContext>();
        public InventoryChestInfoContext() {
        }
        /// <summary>
        /// Only stores state and marks the context dirty. The properties are filled later, by
        /// Refresh.
        /// </summary>
        public void Set(long itemId, System.Action onActionFinished) {
            this._artifactId = itemId;
            this._inited = true;
            this._onActionFinished = onActionFinished;
            this.MarkAsDirty();
        }
        protected override void Refresh(UserReadContext user) {
            if (!this._inited) {
                return;
            }
            // Both the sealed data and the inventory item must exist. If either is missing, the
            // method returns and every property keeps its previous value.
            var unsealedItem = user.Inventory.GetSealedDataById(this._artifactId);
            var item = user.Inventory.GetInventoryItem(this._artifactId);
            if (unsealedItem == null || item == null) {
                return;
            }
            this._item = UserRef.Make(user, item);
            // Needs the affected group count and the rareness. The result is stored so that
            // OnBuyKey can pass it to the key-buying popup.
            this._keyId = this.GetKeyType(unsealedItem);
            this.RarityIndex.Set((int)unsealedItem.Rareness);
            this.KeyRarity.Set((int)unsealedItem.Rareness);
            this.ChestRace.Set(unsealedItem.AffectedTroopsGroups.Count);
            // SetChestName reads KeyRace, so this must be set before that call. For example, three
            // affected groups give KeyRace 2.
            this.KeyRace.Set(unsealedItem.AffectedTroopsGroups.Count - 1);
            this.SetRarityTitle(unsealedItem);
            this.SetChestName();
            this.KeysQuantity.Set(user.BlackMarket.GetItemsCount(this._keyId));
            var slot = user.Inventory.GetSlotByInventoryItemId(this._artifactId);
            // The move button is shown only when the item's slot is of kind TempStorage.
            this.ShowMoveButton.Set(StaticData.Current.InventoryData.GetSlot(slot.Id).Kind == InventorySlotKind.TempStorage);
            // Only temporary-storage items need the ticking countdown that RefreshOnNormalized
            // keeps up.
            if (this.ShowMoveButton) {
                this.Subscriber.EnableOnNormalized(user);
            }

            // Exactly one of the three buttons ends up true. Move wins, then Buy when the user
            // holds no keys, and Open otherwise. For example, a chest outside temp storage with 0
            // keys shows only Buy.
            this.ShowByButton.Set(!this.ShowMoveButton && this.KeysQuantity == 0);
            this.ShowOpenButton.Set(!this.ShowMoveButton && !this.ShowByButton);
            this.AffectedTroopsGroups.Set(unsealedItem.AffectedTroopsGroups);
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            builder.AppendLine(Localizer.Instance.Localize("forms-formHero_inventoryControlDescription_Effect"));
            // Joins the localized names of the affected groups with ", " after an effect header
            // line. A group value that matches no case appends no name, but a separator still
            // follows it unless it is the last one.
            for (var i = 0; i < unsealedItem.AffectedTroopsGroups.Count; i++) {
                switch ((TroopsGroupId)unsealedItem.AffectedTroopsGroups[i]) {
                    case TroopsGroupId.Infantry:
                    case TroopsGroupId.Infantry2:
                        builder.Append(Localizer.Instance.Localize("forms-common-troopsGroupIdInfantry"));
                        break;
                    case TroopsGroupId.Armoured:
                    case TroopsGroupId.Armoured2:
                        builder.Append(Localizer.Instance.Localize("forms-common-troopsOrderIdArmoured"));
                        break;
                    case TroopsGroupId.Artillery:
                    case TroopsGroupId.Artillery2:
                        builder.Append(Localizer.Instance.Localize("forms-common-troopsOrderIdArtillery"));
                        break;
                    case TroopsGroupId.Aerospace:
                    case TroopsGroupId.Aerospace2:
                        builder.Append(Localizer.Instance.Localize("forms-common-troopsOrderIdAerospace"));
                        break;
                }

                if (i < unsealedItem.AffectedTroopsGroups.Count - 1) {
                    builder.Append(", ");
                } else {
                    // On the last index this break ends the loop just as the loop condition would.
                    break;
                }
            }

            this.ContainedItems.Set(builder.ToString());
        }
        /// <summary>
        /// Called while the subscription is enabled. It keeps TemporaryTimer current and shuts the
        /// subscription off once the item is gone or its storage time has run out.
        /// </summary>
        protected override void RefreshOnNormalized(UserReadContext user) {
            if (this._item.IsNull) {
                this.Subscriber.DisableOnNormalized();
                return;
            }

            var unsealedItem = this._item.Get(user);
            // This uses the button flag from the last Refresh, so only temporary-storage items are
            // timed.
            if (this.ShowMoveButton) {
                var storageTime = AppModel.Settings.Features.Inventory.StorageTime;
                // Remaining time = issue time + configured storage time − current normalized time.
                // For example, with 24 h of storage and the item issued 23 h ago, 1 h remains.
                var timer = unsealedItem.InventoryItemInfo.IssueTime.Add(storageTime) - user.Normalization.Time;
                if (timer.TotalSeconds > 0) {
                    this.TemporaryTimer.Set(FormatHelper.GetDateTimeString(timer, DateFormatModes.ThreeValues));
                } else {
                    // Once the time has run out, the countdown stops and the owner is told through
                    // the callback instead of being shown a zero or negative timer.
                    this.Subscriber.DisableOnNormalized();
                    this.OnActionFinished();
                }
            }
        }
        /// <summary>
        /// Any rareness other than the four listed leaves Rarity unchanged.
        /// </summary>
        private void SetRarityTitle(SealedInventoryItemData data) {
            switch (data.Rareness) {
                case InventoryItemRareness.Common:
                    this.Rarity.Set(Localizer.Instance.Localize("forms-formHero_inventoryControlDescription_Common"));
                    break;
                case InventoryItemRareness.Uncommon:
                    this.Rarity.Set(Localizer.Instance.Localize("forms-formHero_inventoryControlDescription_Uncommon"));
                    break;
                case InventoryItemRareness.Rare:
                    this.Rarity.Set(Localizer.Instance.Localize("forms-formHero_inventoryControlDescription_Rare"));
                    break;
                case InventoryItemRareness.Epic:
                    this.Rarity.Set(Localizer.Instance.Localize("forms-formHero_inventoryControlDescription_Epic"));
                    break;
            }
        }

        /// <summary>
        /// Picks a key type id from the affected group count (1–4) and the rareness. For example, 2
        /// groups at Rare give 2504.
        /// </summary>
        private int GetKeyType(SealedInventoryItemData data) {
            var items = data.AffectedTroopsGroups.Count;
            switch (items) {
                case 1:
                    switch (data.Rareness) {
                        case InventoryItemRareness.Uncommon:
                            return 2500;
                        case InventoryItemRareness.Rare:
                            return 2501;
                        case InventoryItemRareness.Epic:
                            return 2502;
                    }

                    // Common rareness, and any rareness not listed, drop out of the inner switch
                    // to the fallback below.
                    break;
                case 2:
                    switch (data.Rareness) {
                        case InventoryItemRareness.Uncommon:
                            return 2503;
                        case InventoryItemRareness.Rare:
                            return 2504;
                        case InventoryItemRareness.Epic:
                            return 2505;
                    }

                    break;
                case 3:
                    switch (data.Rareness) {
                        case InventoryItemRareness.Uncommon:
                            return 2506;
                        case InventoryItemRareness.Rare:
                            return 2507;
                        case InventoryItemRareness.Epic:
                            return 2508;
                    }

                    break;
                case 4:
                    switch (data.Rareness) {
                        case InventoryItemRareness.Uncommon:
                            return 2509;
                        case InventoryItemRareness.Rare:
                            return 2510;
                        case InventoryItemRareness.Epic:
                            return 2511;
                    }

                    break;
            }

            // Fallback for the unmatched cases. For example, 1 group at Common gives 2500 + 1 − 1
            // = 2500, and 5 groups give 2504.
            return 2500 + data.AffectedTroopsGroups.Count - 1;
        }

        /// <summary>
        /// Maps KeyRace 0–3 to a localized name. Any other value leaves Name as it was.
        /// </summary>
        private void SetChestName() {
            switch (this.KeyRace.Value) {
                case 0:
                    this.Name.Set(Localizer.Instance.Localize("forms-formHero_inventoryItemSealed_typeNords"));
                    break;
                case 1:
                    this.Name.Set(Localizer.Instance.Localize("forms-formHero_inventoryItemSealed_typeOrks"));
                    break;
                case 2:
                    this.Name.Set(Localizer.Instance.Localize("forms-formHero_inventoryItemSealed_typeElves"));
                    break;
                case 3:
                    this.Name.Set(Localizer.Instance.Localize("forms-formHero_inventoryItemSealed_typeDragons"));
                    break;
            }
        }

        private void OnActionFinished() {
            if (this._onActionFinished != null) {
                this._onActionFinished();
            }
        }

        /// <summary>
        /// The user read context is disposed before the command runs, so it is used only to find a
        /// free storage slot id.
        /// </summary>
        public void OnMoveToStore() {
            int? freeSlotId;
            using (var user = AppModel.ReadUser()) {
                freeSlotId = user.Inventory.GetFreeStorageSlotId();
            }

            // With no free storage slot, only a message box is shown and the item is not moved.
            // The callback still fires in both cases.
            if (!freeSlotId.HasValue) {
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-formHero_inventoryControlDescription_alertRemoveItem"), DialogResult.Ok, true, null, null, null, false, ButtonColor.Red);
            } else {
                var cmd = new MoveInventoryItemToStorageSlotCmd(this._artifactId, freeSlotId.Value);
                cmd.Execute();
            }

            this.OnActionFinished();
        }

        public void OnBuyKey() {
            // Uses the key type id computed by the most recent Refresh.
            AppViewModel.Popups.Open(PopupType.InventoryKeyBuying, new Popups.InventoryKeyBuyingPopupContext.State { TypeId = this._keyId });
            this.OnActionFinished();
        }

        public void OnOpen() {
            var cmd = new UnsealInventoryItemCmd(this._artifactId);
            // Blocks the UI through the waiting view when the command starts and unblocks it when
            // the command finishes.
            cmd.IfStarting(x => { AppViewModel.WaitingView.SetWaitingView(UserEditState.Blocked); }).IfFinished(x => { AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked); }).Execute();
            this.OnActionFinished();
        }

        public void OnDestroy() {
            // Removal happens only in the dialog callback, and only after the user answers Yes.
            AppViewModel.Dialogs.OpenMessageBox(
                Localizer.Instance.Localize("forms-formHero_inventoryControlDescription_descriptionAlert"),
                DialogResult.Yes | DialogResult.No,
                true,
                result => {
                    if (result == DialogResult.Yes) {
                        var cmd = new RemoveInventoryItemCmd(this._artifactId);
                        cmd.IfStarting(x => { AppViewModel.WaitingView.SetWaitingView(UserEditState.Blocked); }).IfFinished(x => { AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked); }).Execute();
                    }
                },
                null,
                null,
                false,
                ButtonColor.Red);
            // This runs right after the dialog opens, before the user answers, so the owner is
            // notified regardless of the choice.
            this.OnActionFinished();
        }
    }
}
