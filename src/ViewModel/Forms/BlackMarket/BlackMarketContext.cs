/*
 * Hosts the black market form with five switchable tabs and keeps in State which tab, and which
 * items and troops sub-tabs, to open. Openers pass either a State or a
 * BlackMarketBaseContext.State, which is mapped onto a State, through RawState. OnEnabled then
 * reads the missing resources from that state, and MissingRes picks the start tab and which
 * resource offers to show. Refresh writes the chosen tab into TabIndex. The change handler for
 * TabIndex disables the previous tab and enables the new one, and only that current tab is enabled
 * and disabled together with the form.
 */
using System.Collections.Generic;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Quests.Completions;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Static;
using Assets.Model;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Base.Forms.BlackMarket;
using Assets.ViewModel.Base.Controls;
using Assets.Model.Base.Gameplay.Quests.Completions;

namespace Assets.ViewModel.Forms.BlackMarket
{
    public class BlackMarketContext : FormContext<BlackMarketContext.State>, IFormContextWithState
    {
        /// <summary>
        /// The tab enabled together with the form; null until the first tab change.
        /// </summary>
        private IContext _currentTab;
        /// <summary>
        /// Starts at -1, which matches no tab, so the first Refresh always sets it.
        /// </summary>
        public readonly IntProperty TabIndex = new IntProperty(-1);

        public readonly BlackMarketItemsContext Items = new BlackMarketItemsContext();
        public readonly BlackMarketTroopsContext Troops = new BlackMarketTroopsContext();
        public readonly Hospital.HospitalTabContext Hospital = new Hospital.HospitalTabContext();
        public readonly BlackMarketProtoCrystalsContext ProtoCrystals = new BlackMarketProtoCrystalsContext();
        public readonly BlackMarketOwnItemsContext OwnItems = new BlackMarketOwnItemsContext();

        public BlackMarketContext()
        {
        }

        #region Properties to init
        /// <summary>
        /// Header resources shown with the form; ChangeTabIndex dereferences it, so it must be
        /// assigned before any tab change.
        /// </summary>
        public HeaderResourcesContext ResourceContext
        {
            get;
            set;
        }
        #endregion

        /// <summary>
        /// The later version's openers hand in a category (BlackMarketBaseContext.State): the
        /// items' sub-tab that lists it opens (boosts under construction, the resources group's
        /// kits under resources, other items under items).
        /// </summary>
        object IFormContextWithState.RawState
        {
            get { return CurrentState; }
            set
            {
                var later = value as BlackMarketBaseContext.State;
                // Any other value is cast to State, so a value of another type throws
                // InvalidCastException; a later-version state starts from a fresh State in which
                // only the items sub-tab is chosen.
                CurrentState = later == null ? (State)value : new State();
                // Categories from ResourceItems to ConstructionItems, inclusive by enum value,
                // share the Resource sub-tab.
                if (later != null)
                    CurrentState.ItemsState.TabToOpen = later.CategoryToOpen == Categories.Boosts
                        ? BlackMarketItemsContext.Tab.Contruction
                        : later.CategoryToOpen >= Categories.ResourceItems && later.CategoryToOpen <= Categories.ConstructionItems
                            ? BlackMarketItemsContext.Tab.Resource
                            : BlackMarketItemsContext.Tab.Items;
                OnStateChanged();
            }
        }

        protected override void Initialize(UserReadContext user)
        {
            CheckEmptyState();
            TitleText.SetLocalizedValue("forms-blackMarket-header");
        }

        protected override void OnEnabled()
        {
            // Attached here and removed in OnDisabled, so tab changes are handled only while the
            // form is enabled.
            TabIndex.OnChange += TabIndexOnChange;

            var resTypes = new List<ResourceTypeId>();
            // Only money, titanite and uranium shortages are taken into account.
            if (CurrentState.MissingResources != null)
            {
                if (CurrentState.MissingResources.Money > 0) resTypes.Add(ResourceTypeId.Money);
                if (CurrentState.MissingResources.Titanite > 0) resTypes.Add(ResourceTypeId.Titanite);
                if (CurrentState.MissingResources.Uranium > 0) resTypes.Add(ResourceTypeId.Uranium);
            }
            MissingRes(resTypes);
        }

        protected override void OnDisabled()
        {
            TabIndex.OnChange -= TabIndexOnChange;
            // Cleared so that a later opening without a new state does not react to the same
            // shortage again.
            CurrentState.MissingResources = null;
        }

        protected virtual void MissingRes(List<ResourceTypeId> resTypes)
        {
            bool hasResourceItems = false;
            // The user is read only when something is missing.
            if (resTypes.Count != 0)
            {
                using (var user = AppModel.ReadUser())
                    hasResourceItems = HasResourceItems(user.BlackMarket.BoughtItems, resTypes);
            }
            // If the player already owns an item that yields a missing resource, the OwnItems tab
            // opens instead of the shop.
            if (hasResourceItems)
            {
                CurrentState.TabToOpen = Tab.OwnItems;
                return;
            }
            CurrentState.TabToOpen = Tab.Items;

            // Missing construction blocks with no missing resources open the Items sub-tab of the
            // items tab.
            if (resTypes.Count == 0 && CurrentState.MissingConstructionBlocks != 0)
            {
                CurrentState.ItemsState.TabToOpen = BlackMarketItemsContext.Tab.Items;
                return;
            }
            // With all three resources missing, the show flags keep their previous values;
            // otherwise each flag is set to whether its resource is missing, so with nothing
            // missing all three become false.
            if (resTypes.Count == 3)
                return;

            Items.ShowMoney.Set(resTypes.Contains(ResourceTypeId.Money));
            Items.ShowTitanite.Set(resTypes.Contains(ResourceTypeId.Titanite));
            Items.ShowUranium.Set(resTypes.Contains(ResourceTypeId.Uranium));
        }

        private void ChangeTabIndex()
        {
            // The old tab is disabled before the new one is chosen, so one tab is active at a
            // time.
            if (_currentTab != null)
                _currentTab.Disable();
            var tab = (Tab)TabIndex.Value;
            // Recording the tab in the state lets Refresh restore it later.
            CurrentState.TabToOpen = tab;
            ResourceContext.IsExtended.Set(tab == Tab.ProtoCrystals);
            switch (tab)
            {
                case Tab.Items:
                    _currentTab = Items;
                    Items.Set(CurrentState.ItemsState);
                    break;
                case Tab.Troops:
                    Troops.Set(CurrentState.TroopsState);
                    _currentTab = Troops;
                    break;
                case Tab.Hospital:
                    Hospital.Set(false);
                    _currentTab = Hospital;
                    break;
                case Tab.ProtoCrystals:
                    _currentTab = ProtoCrystals;
                    break;
                case Tab.OwnItems:
                    _currentTab = OwnItems;
                    break;
                // Boosts has no case, so it ends up here along with any out-of-range value.
                default:
                    throw new System.InvalidOperationException("Tab doesn't exists");
            }
            _currentTab.Enable();
        }

        protected override void Refresh(UserReadContext user)
        {
            // Static data is required only while the app is active.
            if (AppModel.IsActive && StaticData.Current == null)
                throw new System.InvalidOperationException("Cannot init BlackMarket without StaticData");
            CheckEmptyState();
            var tab = (int)CurrentState.TabToOpen;
            // Set only when different, because setting TabIndex triggers ChangeTabIndex, which
            // rebuilds the tab.
            if (tab != TabIndex)
                TabIndex.Set(tab);
            // The open-market quest completion is tried on every tab except Hospital.
            if (TabIndex.Value != (int)Tab.Hospital)
                QuestCompletionByClient.TryComplete(user, QuestCompletionByClientCode.OpenBlackMarket);
        }

        protected override void EnableChildren()
        {
            if (_currentTab != null)
                _currentTab.Enable();
        }

        protected override void DisableChildren()
        {
            if (_currentTab != null)
                _currentTab.Disable();
        }

        /// <summary>
        /// TabToOpen is the tab shown on Refresh; MissingResources and MissingConstructionBlocks
        /// describe the shortage the opener reports; the nested states are handed to the items and
        /// troops tabs.
        /// </summary>
        public class State
        {
            public Tab TabToOpen;
            public BlackMarketTroopsContext.State TroopsState = new BlackMarketTroopsContext.State();
            public BlackMarketItemsContext.State ItemsState = new BlackMarketItemsContext.State();
            public Resources MissingResources;
            public int MissingConstructionBlocks;
        }

        public enum Tab
        {
            Items,
            Troops,
            Hospital,
            ProtoCrystals,
            OwnItems,
            // Named by BlackMarketDiscountContext as the boosters discount's tab; no copy opens it.
            Boosts,
        }

        private void TabIndexOnChange()
        {
            ChangeTabIndex();
        }

        private bool HasResourceItems(IEnumerable<UserBlackMarketItem> items, ICollection<ResourceTypeId> resTypes)
        {
            foreach (var userItem in items)
            {
                // Bought items that static data does not know are skipped.
                var item = StaticData.Current.BlackMarketData.GetType((int)userItem.Id);
                if (item == null)
                    continue;
                // -1 matches no resource type, so items without resource data never count.
                var resType = (ResourceTypeId)(-1);
                if (item.ResourcesData != null)
                {
                    // Later checks overwrite earlier ones, so Money wins over Titanite and
                    // Titanite over Uranium: an item yielding both uranium and money counts only
                    // as Money.
                    if (item.ResourcesData.Resources.Uranium > 0) resType = ResourceTypeId.Uranium;
                    if (item.ResourcesData.Resources.Titanite > 0) resType = ResourceTypeId.Titanite;
                    if (item.ResourcesData.Resources.Money > 0) resType = ResourceTypeId.Money;
                }
                if (resTypes.Contains(resType))
                    return true;
            }
            return false;
        }
    }
}
