/*
 * A form for a scientific center building with an info tab and a tech tree tab, chosen by
 * TabIndex. When the state has no building, Refresh binds it to the user's building of type 127.
 * It then opens the info tab if QuestsUtils.CheckTargetBuilding(127) is true, and otherwise the
 * tab named in the state. TabIndexOnChange swaps the active child, sets the title and stores the
 * tab in the state, and the form's enable and disable reach only that child.
 */
using Assets.Model;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Forms.BuildingInfo;
using Assets.ViewModel.Forms.Questinfo;
using Assets.ViewModel.Base.Forms.BuildingInfo;

namespace Assets.ViewModel.Forms.ScientificCenter
{
    public class ScientificCenterContext : FormContext<ScientificCenterContext.State>
    {
        public enum Tab
        {
            Info,
            TechTree
        }

        public class State
        {
            public Tab TabToOpen;
            public int? ScrollToSceneObjectTypeId;
            public int? ScrollIndex;
            public bool ScrollTop;
            public UserRef<SceneObject> ObjectRef;
        }

        private IContext _currentTab;

        public readonly Property<int> TabIndex = new Property<int>();
        public readonly BuildingInfoTabContext BuildingInfo = new BuildingInfoTabContext();
        public readonly TechTreeContext TechTree = new TechTreeContext();

        protected override void OnEnabled()
        {
            // Without a state, the tech tree starts at the top. OnDisabled clears ScrollTop, so
            // only the first enable after a state asks for it scrolls to the top.
            TechTree.IsScrollTop.Set(CurrentState == null || CurrentState.ScrollTop);
        }

        protected override void OnDisabled()
        {
            CurrentState.ScrollTop = false;
        }

        protected override void Initialize(UserReadContext user)
        {
            // The handler is subscribed in Initialize, not in OnEnabled, and OnDisabled does not
            // remove it, so it stays attached while the form is disabled.
            TabIndex.OnChange += TabIndexOnChange;
            
			// While the app model is inactive, the form is marked dirty.
			if (!AppModel.IsActive)
				MarkAsDirty();
        }

        protected override void Refresh(UserReadContext user)
        {
            // While the app model is active, Refresh needs static data and throws at once if there
            // is none.
            if (AppModel.IsActive && StaticData.Current == null)
                throw new System.InvalidOperationException("Cannot init ScientificCenter without StaticData");

            CheckEmptyState();

            if (CurrentState.ObjectRef.IsNull)
                CurrentState.ObjectRef.Set(user, user.Sector.GetBuildingByType(127));

            if (QuestsUtils.CheckTargetBuilding(127))
            {
                // A changed TabIndex runs TabIndexOnChange through OnChange, and an unchanged one
                // calls it directly, so the tab is rebuilt on every refresh.
                if (0 != TabIndex)
                {
                    TabIndex.Set(0);
                }
                else
                {
                    TabIndexOnChange();
                }
            }
            else
            {
                var newTabIndex = (int)CurrentState.TabToOpen;
                if (newTabIndex != TabIndex)
                {
                    TabIndex.Set(newTabIndex);
                }
                else
                {
                    TabIndexOnChange();
                }
            }
        }

        private void TabIndexOnChange()
        {
            if (_currentTab != null)
                _currentTab.Disable();

            var tab = (Tab)TabIndex.Value;
            // The tab is written back to the state so a later refresh reopens it.
            CurrentState.TabToOpen = tab;

            switch (tab)
            {
                case Tab.Info:
                    TitleText.SetLocalizedValue("forms-scientificCenter-header");
                    BuildingInfo.Set(CurrentState.ObjectRef, TitleText);
                    _currentTab = BuildingInfo;
                    break;
                case Tab.TechTree:
                    TitleText.SetLocalizedValue("forms-scientificCenter-technologies");
                    _currentTab = TechTree;
                    // ScrollIndex falls back to 0 when the state gives none.
                    TechTree.Set(CurrentState.ScrollIndex ?? 0);
                    break;
                default:
                    // Any TabIndex value other than the two tabs throws.
                    throw new System.InvalidOperationException("Tab " + tab + " is not exists");
            }
            AppViewModel.MainScene.Context.Wizard.Utils.ScientificCenterCheckTab(tab);
            if (_currentTab != null)
                _currentTab.Enable();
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
    }
}
