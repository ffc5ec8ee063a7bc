/*
 * Builds the black market's item lists and the flags that show or hide its sections. Refresh runs
 * LoadData, which fills the collections from BlackMarketItemsProvider and works out VIP and
 * slot-key availability. It then runs SetParameters, which sets the construction-block flag, the
 * daily resource-kit line, any pending visibility group and the gem flags. A State given through
 * Set picks the tab and the visibility group. When the daily kit limit is used up, Subscribe turns
 * on normalization ticks so that RefreshOnNormalized can count down to the next UTC day. The
 * OnShow methods make the four resource sections act as an accordion in which at most one section
 * is open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Forms.BlackMarket.ResourceItems;
using Assets.ViewModel.Base.Forms.BlackMarket.VIPItems;
using Assets.ViewModel.Base.Common.Misc;

namespace Assets.ViewModel.Base.Forms.BlackMarket
{
    public class BlackMarketItemsContext : RefreshableContext
    {
        /// <summary>
        /// Request for how to open the form. Subscribe applies TabToOpen. SetParameters uses
        /// VisibilityGroup once and then clears it. Set clears ForceRefresh after marking the
        /// context dirty.
        /// </summary>
        public class State
        {
            public Tab TabToOpen;
            public int ScrollToSceneObjectTypeId;
            public int? VisibilityGroup;
            public bool ForceRefresh;
        }

        public readonly ContextList<BlackMarketResourceBoostContext> ResourceAccelerationCollection =
            new ContextList<BlackMarketResourceBoostContext>();
        public readonly ContextList<BlackMarketResourcesItemsContext> UraniumKitCollection =
            new ContextList<BlackMarketResourcesItemsContext>();
        public readonly ContextList<BlackMarketResourcesItemsContext> TitaniteKitCollection =
            new ContextList<BlackMarketResourcesItemsContext>();
        public readonly ContextList<BlackMarketResourcesItemsContext> MoneyKitCollection =
            new ContextList<BlackMarketResourcesItemsContext>();
        public readonly ContextList<BlackMarketConstructionItemContext> ConstructionBlocks =
            new ContextList<BlackMarketConstructionItemContext>();
        public readonly ContextList<BlackMarketBoostItemContext> ConstructionItemsCollection =
            new ContextList<BlackMarketBoostItemContext>();
        public readonly ContextList<BlackMarketBoostItemContext> SendingTroopsBoostItemsCollection =
            new ContextList<BlackMarketBoostItemContext>();
        public readonly ContextList<BlackMarketTeleportItemContext> TeleportItemsCollection =
            new ContextList<BlackMarketTeleportItemContext>();
        public readonly ContextList<BlackMarketGemChestRemovalItemContext> GemChests =
            new ContextList<BlackMarketGemChestRemovalItemContext>();
        public readonly ContextList<BlackMarketGemChestRemovalItemContext> GemRemovals =
            new ContextList<BlackMarketGemChestRemovalItemContext>();
        public readonly ContextList<BlackMarketSlotKeyItemContext> SlotKeys =
            new ContextList<BlackMarketSlotKeyItemContext>();
        public readonly ContextList<BlackMarketVipItemContext> VipItems =
            new ContextList<BlackMarketVipItemContext>();
        public readonly ContextList<BlackMarketVipItemContext> VipActivators =
            new ContextList<BlackMarketVipItemContext>();
        public readonly ContextList<BlackMarketVipItemContext> VipPoints =
            new ContextList<BlackMarketVipItemContext>();
        public readonly BlackMarketSectorSkinsContext Skins =
            new BlackMarketSectorSkinsContext();

        public readonly BoolProperty ShowSendingTroopsBoosts =
            new BoolProperty();
        public readonly BoolProperty VipPointsEnabled =
            new BoolProperty();
        public readonly BoolProperty VipActivatorsEnabled =
            new BoolProperty();
        /// <summary>
        /// Starts as true, so the acceleration section is open at first while the three kit
        /// sections are closed.
        /// </summary>
        public readonly BoolProperty ShowAcc =
            new BoolProperty(true);
        public readonly BoolProperty ShowUranium =
            new BoolProperty();
        public readonly BoolProperty ShowTitanite =
            new BoolProperty();
        public readonly BoolProperty ShowMoney =
            new BoolProperty();
        public readonly BoolProperty ShowConstructionBlocks =
            new BoolProperty();
        public readonly BoolProperty GemsEnabled =
            new BoolProperty();
        public readonly BoolProperty GemRemovalsEnabled =
            new BoolProperty();
        public readonly BoolProperty SlotKeyEnabled =
            new BoolProperty();
        public readonly StringProperty AvailableResourceKitsAmount =
            new StringProperty();
        public readonly StringProperty ResourceTabName =
            new StringProperty();
        public readonly StringProperty ConstructionName =
            new StringProperty();
        /// <summary>
        /// Holds the Tab value as an int: Resource 0, Contruction 1, Items 2.
        /// </summary>
        public readonly IntProperty TabIndex = new IntProperty();

        /// <summary>
        /// Created empty in Initialize if it is still unset, and replaced by Set. Subscribe and
        /// SetParameters dereference it.
        /// </summary>
        private State _currentState;

        protected override void Initialize(UserReadContext user)
        {
            CheckEmptyState();
            ResourceTabName.SetLocalizedValue("forms-blackMarket-items-resourceTabName");
            ConstructionName.SetLocalizedValue("forms-blackMarket-items-constructionTabName");
        }

        protected override void OnDisabled()
        {
            // With a value set, the next SetParameters passes -1 to SetVisibilityGroup.
            _currentState.VisibilityGroup = -1;
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.BlackMarket.ItemsChanged);
            // Takes the first tier in list order whose UpperUserLevel is at least the user's
            // level. For example, at level 15 with tiers capped at 10 and 20, the tier capped at
            // 20 is used. First throws if no tier qualifies.
            var resKitLimit = 
                StaticData.Current.ResourcesKitsLimits.First(l => user.Experience.Level <= l.UpperUserLevel);
            // Per-tick updates are needed only when the bought count equals the day's maximum
            // exactly.
            if (user.BlackMarket.BoughtResourceItemsCount == resKitLimit.MaxKitsBoughtPerDay)
                Subscriber.EnableOnNormalized();
            var newTab = (int)_currentState.TabToOpen;
            // TabIndex is set only when it differs, so an unchanged tab raises no change.
            if (newTab != TabIndex) TabIndex.Set(newTab);
        }

        protected virtual void LoadData(UserReadContext user)
        {
            UraniumKitCollection.Set(BlackMarketItemsProvider.CreateResKitCollection(ResourceTypeId.Uranium));
            TitaniteKitCollection.Set(BlackMarketItemsProvider.CreateResKitCollection(ResourceTypeId.Titanite));
            MoneyKitCollection.Set(BlackMarketItemsProvider.CreateResKitCollection(ResourceTypeId.Money));

            ResourceAccelerationCollection.Set(BlackMarketItemsProvider.GetResourceAccelerationItems(user, false));
            ConstructionItemsCollection.Set(BlackMarketItemsProvider.GetConstructionItems(user, false));
            // The teleport list is null when the user has no map position.
            TeleportItemsCollection.Set(user.MapPos != null ? BlackMarketItemsProvider.GetTeleportItems(user, false) : null);

            ShowSendingTroopsBoosts.Set(Settings.Features.MovementBoostsEnabled);

            // When the feature is off, the send-troops collection is not reloaded and keeps any
            // earlier items.
            if (ShowSendingTroopsBoosts.Value)
            {
                SendingTroopsBoostItemsCollection.Set(BlackMarketItemsProvider.GetSendTroopsBoostItems(user, false));
            }

            GemChests.Set(BlackMarketItemsProvider.GetGemChestItems(user, false));
            GemRemovals.Set(BlackMarketItemsProvider.GetGemRemovalItems(user, false));

            ConstructionBlocks.Set(BlackMarketItemsProvider.GetConstructionBlocksItems(false));

            VipItems.Set(BlackMarketItemsProvider.GetVipItems(user, false));
            if (user.Vip.HasData)
            {
                var userVipLevel = user.Vip.VipLevel;
                // A VIP level of 0 leaves VipActivators unloaded.
                if (userVipLevel > 0)
                {
                    VipActivators.Set(BlackMarketItemsProvider.GetVipActivators(user, userVipLevel, false));
                }

                if (StaticData.Current.VipData != null &&
                    userVipLevel < StaticData.Current.VipData.VipLevels.Count - 1)
                {
                    VipPoints.Set(BlackMarketItemsProvider.GetVipPoints(user, false));
                }
                else
                {
                    VipPoints.Set(new List<BlackMarketItemBaseContext.Parameters>());
                }

                VipActivatorsEnabled.Set(userVipLevel > 0);
                VipPointsEnabled.Set(StaticData.Current.VipData != null && VipPoints.Count > 0);
            }

            // A null count means the gem data is unknown, and both branches below then disable
            // slot keys.
            int? activeGemsCount = user.Gem.ActiveGemsCount;

            // Slot activators bought earlier take up free slots.
            var formerActivatedKeyItems =
                user.BlackMarket.BoughtItems.Where(x => x.TypeId == BlackMarketItemId.SlotActivator).ToList();

            if (formerActivatedKeyItems.Count == 0)
            {
                SlotKeyEnabled.Set(activeGemsCount.HasValue && activeGemsCount < 3);
            }
            else
            {
                int? numberOfFreeGemSlots = activeGemsCount.HasValue ? 3 - activeGemsCount : (int?) null;
                // For example, 1 active gem leaves 3 - 1 = 2; with 1 earlier activator, 2 > 1
                // enables the keys, but with 2 activators it does not.
                SlotKeyEnabled.Set(numberOfFreeGemSlots.HasValue && (int) numberOfFreeGemSlots > formerActivatedKeyItems.Count);
            }
            

            if (SlotKeyEnabled.Value)
            {
                // Slot-key items are loaded only when a key can be used.
                SlotKeys.Set(BlackMarketItemsProvider.GetGemSlotKeyItems(false));
            }
        }

        protected void SetParameters(UserReadContext user)
        {
            ShowConstructionBlocks.Set(StaticData.Current.CheckCurrentConstructionBlocksQuantity(user));
            var resKitLimit =
                StaticData.Current.ResourcesKitsLimits.First(l => user.Experience.Level <= l.UpperUserLevel);
            // At the limit the line shows the time until buying unlocks; otherwise it shows how
            // many kits are left today.
            if (user.BlackMarket.BoughtResourceItemsCount == resKitLimit.MaxKitsBoughtPerDay)
                ShowLeftTimeToUnlockBuing(user);
            else
                ShowResKitBuyingLimit(user);
            // The group is applied once and then cleared, so later refreshes keep whatever
            // grouping is current.
            if (_currentState.VisibilityGroup.HasValue)
            {
                SetVisibilityGroup(_currentState.VisibilityGroup.Value);
                _currentState.VisibilityGroup = null;
            }
            // Resets the request so that a later Subscribe opens the resource tab unless a new
            // State says otherwise.
            _currentState.TabToOpen = Tab.Resource;

            GemsEnabled.Set(Settings.Features.Unit.GemsEnabled);
            // With gems off, SlotKeyEnabled and GemRemovalsEnabled keep the values set earlier.
            if (!GemsEnabled.Value)
                return;

            var building = user.Sector.GetBuildingByType(151);
            // Without a building of type 151, SlotKeyEnabled is forced off even if LoadData
            // enabled it, and GemRemovalsEnabled is left unchanged.
            if (building == null)
            {
                SlotKeyEnabled.Set(false);
                return;
            }
            GemRemovalsEnabled.Set(GemRemovals.Count > 0);
        }

        protected override void Refresh(UserReadContext user)
        {
            // The order matters: SetParameters reads GemRemovals and may override SlotKeyEnabled
            // after LoadData sets them.
            LoadData(user);
            SetParameters(user);
        }

        protected override void RefreshOnNormalized(UserReadContext user)
        {
            // When the countdown reaches or passes zero, per-tick updates stop and the remaining
            // count is shown again.
            if (GetLeftTimeToUnlockBuying(user) <= TimeSpan.Zero)
            {
                Subscriber.DisableOnNormalized();
                ShowResKitBuyingLimit(user);
                return;
            }
            ShowLeftTimeToUnlockBuing(user);
        }

        /// <summary>
        /// A null state is stored as given. ForceRefresh acts only once, because it is cleared
        /// before the context is marked dirty.
        /// </summary>
        public void Set(State state)
        {
            _currentState = state;
            if (state != null && state.ForceRefresh)
            {
                state.ForceRefresh = false;
                MarkAsDirty();
            }
        }

        public enum Tab
        {
            Resource,
            Contruction,
            Items
        }

        /// <summary>
        /// Hook with no effect here, called from SetParameters with the requested group index.
        /// </summary>
        public virtual void SetVisibilityGroup(int groupIndex)
        {}

        private void ShowResKitBuyingLimit(UserReadContext user)
        {
            var limitHead = Localizer.Instance.Localize("forms-blackMarket-items-resKitLimit-buyingLimit");
            var resKitLimit =
                StaticData.Current.ResourcesKitsLimits.First(l => user.Experience.Level <= l.UpperUserLevel);
            var allowedKitsAmount = resKitLimit.MaxKitsBoughtPerDay;
            // For example, a daily maximum of 5 with 3 bought shows the localized heading followed
            // by 2.
            var kitsLeft = allowedKitsAmount - user.BlackMarket.BoughtResourceItemsCount;
            AvailableResourceKitsAmount.Set(string.Format("{0} {1}", limitHead, kitsLeft));
        }

        private void ShowLeftTimeToUnlockBuing(UserReadContext user)
        {
            var limitHead = Localizer.Instance.Localize("forms-blackMarket-items-resKitLimit-buyingAvailableIn");
            AvailableResourceKitsAmount.Set(string.Format("{0} {1}", limitHead, FormatHelper.GetDateTimeString(GetLeftTimeToUnlockBuying(user), DateFormatModes.Full, false, false, false, false)));
        }

        private TimeSpan GetLeftTimeToUnlockBuying(UserReadContext user)
        {
            // Counts down to midnight after the current ServerTime UTC date. For example, a
            // normalized time of 22:30 on that date leaves 1 h 30 min; zero or less ends the
            // countdown in RefreshOnNormalized.
            var nextUnlockDate = ServerTime.UtcNow.Date.AddDays(1);
            return nextUnlockDate - user.Normalization.Time;
        }

        private void CheckEmptyState()
        {
            if (_currentState == null)
                _currentState = new State();
        }

        /// <summary>
        /// Toggles its own section and closes the other three, so at most one resource section is
        /// open at a time.
        /// </summary>
        public void OnShowAcc()
        {
            ShowAcc.Set(!ShowAcc);
            ShowMoney.Set(false);
            ShowUranium.Set(false);
            ShowTitanite.Set(false);
        }

        public void OnShowUranium()
        {
            ShowAcc.Set(false);
            ShowMoney.Set(false);
            ShowUranium.Set(!ShowUranium);
            ShowTitanite.Set(false);
        }

        public void OnShowTitanite()
        {
            ShowAcc.Set(false);
            ShowMoney.Set(false);
            ShowUranium.Set(false);
            ShowTitanite.Set(!ShowTitanite);
        }

        public void OnShowMoney()
        {
            ShowAcc.Set(false);
            ShowMoney.Set(!ShowMoney);
            ShowUranium.Set(false);
            ShowTitanite.Set(false);
        }
    }
}
