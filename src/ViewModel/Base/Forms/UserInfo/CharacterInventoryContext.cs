/*
 * Fills a character inventory view from either the signed-in user's data or another user's game
 * data. It is fetched through GetUserGameDataCmd. Set picks the user and the opening tab and must
 * run before a refresh, since Subscribe and Refresh both branch on _isCurrentUser. Refresh fills
 * storage, dust and key counts only for the current user. It then fills level, name, character,
 * bonuses, equipped slots and alliance emblem through SetGeneralInfo. Slot clicks, info-panel
 * close callbacks and tab changes all go through ProcessItemSelection, which keeps at most one
 * stored slot id selected and the item, chest and keys panels in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Alliances.Notes;
using Assets.Model.Base.Gameplay.Inventory.Commands;
using Assets.Model.Base.Gameplay.Inventory.Data;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Users.Data;
using Assets.Model.Gameplay.Users.Notes;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Contextes.Tabs;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Base.Forms.BlackMarket;
using Assets.ViewModel.Forms.BlackMarket;
using Assets.ViewModel.Forms.Embassy.Emblem;
using Assets.Model.Common.Misc;

namespace Assets.ViewModel.Base.Forms.UserInfo
{
    public class CharacterInventoryContext : RefreshableContext
    {
        public readonly ContextList<InventorySlotItem> LeftSlots = new ContextList<InventorySlotItem>();
        public readonly ContextList<InventorySlotItem> RightSlots = new ContextList<InventorySlotItem>();
        public readonly TabsContext Tabs;

        public readonly InventoryItemsBonusesContext InventoryBonuses = new InventoryItemsBonusesContext();
        public readonly MainStoreContext MainStore = new MainStoreContext();
        public readonly TemporaryStoreContext TemporaryStore = new TemporaryStoreContext();
        public readonly InventoryKeysContext KeysContext = new InventoryKeysContext();
        public readonly AllianceEmblemContext AllianceEmblem = new AllianceEmblemContext();
        public readonly CharacterContext Character = new CharacterContext();
        public readonly InventoryItemInfoContext ItemInfoContext = new InventoryItemInfoContext();
        public readonly InventoryChestInfoContext ChestInfoContext = new InventoryChestInfoContext();

        public readonly BoolProperty ShowKeys = new BoolProperty();
        public readonly BoolProperty ShowItemInfo = new BoolProperty();
        public readonly BoolProperty ShowChestInfo = new BoolProperty();
        public readonly BoolProperty HasItemsToUse = new BoolProperty(true);
        public readonly BoolProperty HasItemsToPowder = new BoolProperty(true);
        public readonly BoolProperty CanBuyArtefacts = new BoolProperty();
        public readonly BoolProperty IsLoading = new BoolProperty();
        public readonly BoolProperty HasAnAlliance = new BoolProperty();

        public readonly IntProperty CharacterId = new IntProperty();
        public readonly IntProperty TemporaryItemQuantity = new IntProperty();
        public readonly IntProperty StoreItemQuantity = new IntProperty();
        public readonly IntProperty CharacterOwnerId = new IntProperty();

        public readonly StringProperty Level = new StringProperty();
        public readonly StringProperty Name = new StringProperty();
        public readonly StringProperty DustQuantity = new StringProperty();
        public readonly StringProperty KeysQuantity = new StringProperty();

        private const int DefaultCharacterTypeId = 1;
        private long? _userId;
        private bool _isCurrentUser;
        private bool insertUnknownSlots;

        private enum Tab
        {
            Bonuses,
            MainStore,
            TemporaryStore
        }

        public CharacterInventoryContext()
        {
            Tabs = new TabsContext(InventoryBonuses, MainStore, TemporaryStore);
            // Switching tabs clears any selection and closes open item or chest info.
            Tabs.OnTabIndexChange += OnCloseInfoView;
        }

        public void Set(long userId)
        {
            _userId = userId;
            _isCurrentUser = _userId.Value == AppModel.UserId;

            // CharacterOwnerId is 0 for the signed-in user and 1 for anyone else, so the view can
            // tell whose inventory it shows.
            CharacterOwnerId.Set(_isCurrentUser ? 0 : 1);
            // The signed-in user opens on the main store; other users open on bonuses, because the
            // store tabs are never filled for them.
            var index = (int)(_isCurrentUser ? Tab.MainStore : Tab.Bonuses);
            Tabs.Index = index;
        }

        protected override void Subscribe(UserReadContext user)
        {
            // Other users' data is a one-off fetch, so there are no inventory or black market
            // events to follow for them.
            if (!_isCurrentUser)
                return;

            Subscriber.Enable(user.Inventory.OnInventoryChanged);
            Subscriber.Enable(user.BlackMarket.ItemsChanged);
        }

        protected override void Refresh(UserReadContext user)
        {
            if (_isCurrentUser)
            {
                SetCurrentUserInfo(user);
                // For the current user the local RawGameData is used, so no server request is
                // made.
                SetGeneralInfo(user, user.RawGameData, AppModel.UserId);
            }
            else if (!IsLoading && _userId != null)
            {
                new GetUserGameDataCmd(_userId.Value)
                    .IfStarting(cmd => IsLoading.Set(true))
                    .IfFinished(cmd => IsLoading.Set(false))
                    .IfOk(cmd =>
                    {
                        var dto = ((GetUserGameDataCmd)cmd).Response.Dto;
                        // A user read context is opened only for the SetGeneralInfo call and is
                        // disposed right after.
                        using (var readUser = user = AppModel.ReadUserOrUseCurrent())
                        {
                            SetGeneralInfo(user, dto.GameData, _userId.Value);
                        }
                    })
                    .Execute();
            }
        }

        private void SetGeneralInfo(UserReadContext user, UserGameData gameData, long userId)
        {
            Level.Set(gameData.Account.Level.ToString());
            Name.Set(gameData.Sector.Name);
            // Artefacts can only be bought for one's own character, so this stays false for other
            // users.
            CanBuyArtefacts.Set(_isCurrentUser && BlackMarketItemHelper.HaveArtefacts(user));
            // When the game data has no character, type id 1 is shown.
            var id = gameData.CharacterData == null ? DefaultCharacterTypeId : gameData.CharacterData.TypeId;
            CharacterId.Set(id);
            Character.Set(id, true);
            InventoryBonuses.Set(gameData, userId);
            LeftSlots.Set(user, SetSlots(true, gameData, insertUnknownSlots));
            RightSlots.Set(user, SetSlots(false, gameData, insertUnknownSlots));
            // HasItemsToPowder depends only on main store slots; HasItemsToUse also counts the
            // equipped left and right slots.
            HasItemsToPowder.Set(MainStore.Slots.List.Any(s => s.CanBeSelected.Value));
            HasItemsToUse.Set(HasItemsToPowder.Value || LeftSlots.List.Any(s => s.CanBeSelected.Value)
                              || RightSlots.List.Any(s => s.CanBeSelected.Value));
            //--alliance---------------------------------------------------------
            var userNote = AppModel.UserNotes[userId];
            // No user note, or a note without an alliance id, leaves HasAnAlliance false and the
            // emblem untouched.
            if (userNote == null || userNote.AllianceId == null)
            {
                HasAnAlliance.Set(false);
                return;
            }

            var allianceNote = AppModel.AllianceNotes[userNote.AllianceId.Value];
            var result = allianceNote != null;
            HasAnAlliance.Set(result);
            if (!result)
                return;

            // The emblem is set only when the alliance note is found; otherwise it keeps whatever
            // it showed before.
            var data = new AllianceEmblemData().Set(allianceNote.Logo, allianceNote.Id);
            AllianceEmblem.Set(data, allianceNote.Name);
        }

        private void SetCurrentUserInfo(UserReadContext user)
        {
            MainStore.Set(user, ProcessItemSelection);
            // Only the temporary store gets MarkAsDirty, so changes made from it can force a
            // refresh.
            TemporaryStore.Set(user, ProcessItemSelection, MarkAsDirty);

            KeysContext.RefreshContext();
            DustQuantity.Set(Math.Floor(user.Inventory.DustAmount));
            SetKeysQuantity(user);
            TemporaryItemQuantity.Set(user.Inventory.GetTemporaryItemQuantity());
            StoreItemQuantity.Set(user.Inventory.GetStorageItemQuantity());
        }

        /// <summary>
        /// Splits the active slots between the left and right columns. As an iterator it runs only
        /// when its result is enumerated. Slots with no item groups count as unknown. With 10
        /// active and 3 unknown slots, unknown indices 0 go left and 1–2 go right when inserted.
        /// Active indices 3–5 go left (3 up to 10/2 + 3/2 = 6) and 6–9 go right.
        /// </summary>
        private IEnumerable<InventorySlotItem.State> SetSlots(bool isLeft, UserGameData gameData,
            bool insertUnknownSlots)
        {
            var staticSlots =
                StaticData.Current.InventoryData.InventorySlots
                    .Where(s => s.Kind == InventorySlotKind.Active)
                    .ToList();
            var unknownSlots = staticSlots.Where(s => s.InventoryItemGroups.Count == 0).ToList();
            // Integer division gives the left column the smaller half of the unknown slots when
            // their count is odd.
            var i = isLeft ? 0 : unknownSlots.Count / 2;
            var to = isLeft ? unknownSlots.Count / 2 : unknownSlots.Count;
            if (insertUnknownSlots)
            {
                for (; i < to; i++)
                {
                    yield return GetNewItem(unknownSlots[i], gameData);
                }
            }

            // The first unknownSlots.Count entries of the active list are skipped, so those
            // entries are treated as the unknown slots.
            i = isLeft ? unknownSlots.Count : staticSlots.Count / 2 + unknownSlots.Count / 2;
            to = isLeft ? staticSlots.Count / 2 + unknownSlots.Count / 2 : staticSlots.Count;
            for (; i < to; i++)
            {
                yield return GetNewItem(staticSlots[i], gameData);
            }
        }

        private InventorySlotItem.State GetNewItem(InventorySlotInfo info, UserGameData gameData)
        {
            return new InventorySlotItem.State
            {
                SlotInfo = info,
                OnClick = ProcessItemSelection,
                SlotKind = InventorySlotKind.Active,
                GameData = gameData,
                IsCurrentUser = _isCurrentUser
            };
        }

        /// <summary>
        /// Sums the user's owned count over every black market item of the inventory key type.
        /// </summary>
        private void SetKeysQuantity(UserReadContext user)
        {
            var count = 0;
            foreach (var item in BlackMarketItemsProvider.ItemsByType(BlackMarketItemTypeId.InventoryKeyItems))
            {
                var id = item.Id;
                count += user.BlackMarket.GetItemsCount(id);
            }

            KeysQuantity.Set(count);
        }

        /// <summary>
        /// The predicate applies only to enabled stores; every equipped left and right slot is
        /// deselected whatever the predicate says.
        /// </summary>
        private void DeselectByCondition(Func<InventorySlotItem, bool> predicate)
        {
            if (MainStore.Enabled)
                MainStore.DeselectByCondition(predicate);
            if (TemporaryStore.Enabled)
                TemporaryStore.DeselectByCondition(predicate);
            foreach (var item in LeftSlots.List.Concat(RightSlots.List))
            {
                item.Deselect();
            }
        }

        private void ProcessItemSelection(InventorySlotItem item)
        {
            // A null, locked or empty slot clears every selection. Any other slot keeps only store
            // slots that share its SlotId selected.
            if (item == null || item.Locked.Value || !item.ContainsItem.Value)
            {
                DeselectByCondition(s => true);
            }
            else
            {
                DeselectByCondition(s => s.SlotId != item.SlotId);
            }

            // A slot can hold a chest, an item or both, and each panel is shown from its own flag.
            ShowChestInfo.Set(item != null && item.ContainsChest.Value);
            ShowItemInfo.Set(item != null && item.ContainsItem.Value);
            // A null item means close: the info panels are hidden, but the keys panel is left as
            // it is.
            if (item == null)
                return;

            // Picking a slot hides the keys panel so it does not overlap the info panels.
            ShowKeys.Set(false);
            if (ShowChestInfo)
                ChestInfoContext.Set(item.InventoryItemId, OnCloseInfoView);
            if (ShowItemInfo)
                ItemInfoContext.Set(item.InventoryItemId, MarkAsDirty, OnCloseInfoView);
        }

        private void OnCloseInfoView()
        {
            ProcessItemSelection(null);
        }

        public void OnChangeName()
        {
            AppViewModel.Popups.Open(PopupType.ChangeNamePopup);
        }

        public void OnChangeCharacter()
        {
            AppViewModel.Forms.Open(FormType.ChooseCharacterForm);
        }

        public void OnOpenKeysInfo()
        {
            // Toggles the keys panel; it is also hidden whenever a slot is picked.
            ShowKeys.Set(!ShowKeys);
        }

        public void GoToBlackMarket()
        {
            AppViewModel.Forms.Open(FormType.BlackMarketForm,
                new BlackMarketBaseContext.State(Categories.Artefacts));
        }
    }
}
