/*
 * Form that hosts three dragon tabs (info, battle, abilities tree), built once in the constructor
 * in enum order. The form opens on State.TabToOpen, and disabling it saves the current tab back
 * into that state. Each tab change sets the help text key and the animation visibility: the dragon
 * is hidden on the battle tab, and its animation state is updated on the info tab. One
 * DragonInfoAnimationContext is shared with the battle tab.
 */
using System;
using System.Linq;
using Assets.Model;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay.Static;
using Assets.Model.Base.Gameplay.Dragon.Data;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;

using Assets.ViewModel.Base.Common.Contextes.Tabs;

namespace Assets.ViewModel.Stormfall.Forms.Dragon
{
    public class DragonInfoContext : FormContext<DragonInfoContext.State>
    {
        public enum Tab
        {
            Info,
            Battle,
            AbilitiesTree,
        }

        public class State
        {
            public Tab TabToOpen;

            public State()
                : this(Tab.Info)
            {}

            public State(Tab tabToOpen)
            {
                TabToOpen = tabToOpen;
            }
        }

        /// <summary>
        /// The tab index equals the Tab enum value, because the contexts are created in
        /// Enum.GetValues order.
        /// </summary>
        public TabsContext Tabs;

        public readonly BoolProperty IsResearchInProgress = new BoolProperty();
        public readonly DragonInfoAnimationContext AnimationContext = new DragonInfoAnimationContext();

        /// <summary>
        /// Set on enable, so the first Refresh after enabling selects the stored tab once and later
        /// refreshes keep the user's choice.
        /// </summary>
        private bool _dirtyTab;

        public DragonInfoContext()
        {
            var tabValues = (Tab[])Enum.GetValues(typeof (Tab));
            var tabContexts = new IContext[tabValues.Length];
            for (var i = 0; i < tabValues.Length; i++)
            {
                tabContexts[i] = GetTabContext(tabValues[i]);
            }

            Tabs = new TabsContext(tabContexts);
        }

        protected override void Initialize(UserReadContext user)
        {
            TitleText.Set(StaticData.GetObjectType(StaticDataType.Dragon).Name);
            
            CheckEmptyState();
        }

        protected override void Subscribe(UserReadContext user)
        {
            // Refreshes the form whenever the dragon model reports a change.
            Subscriber.Enable(user.Dragon.OnChanged);
        }

        protected override void OnEnabled()
        {
            _dirtyTab = true;
            // The handler is added on enable and removed on disable, so tab changes are handled
            // only while the form is enabled.
            Tabs.OnTabIndexChange += OnTabChange;
        }

        protected override void OnDisabled()
        {
            // Saves the tab so that reopening with this state returns to it.
            CurrentState.TabToOpen = (Tab)Tabs.Index;
            Tabs.OnTabIndexChange -= OnTabChange;
        }

        protected override void Refresh(UserReadContext user)
        {
            CheckEmptyState();

            if (_dirtyTab)
            {
                Tabs.Index = (int)CurrentState.TabToOpen;
                _dirtyTab = false;
            }

            // True while any ability has research under way.
            IsResearchInProgress.Set(
                user.Dragon.Abilities.Any(ability => ability.ConstructionInfo.IsInProgress));

            // Applies the tab-dependent help text and animation on every refresh, not only when
            // the tab changes.
            OnTabChange();
        }

        private void OnTabChange()
        {
            var tab = (Tab) Tabs.Index;

            HelpText.Set(GetHelpText(tab));

            AnimationContext.ShowDragon.Set(tab != Tab.Battle);
            if (tab == Tab.Info)
            {
                using (var user = AppModel.ReadUserOrUseCurrent())
                {
                    AnimationContext.SetDragonAnimationState(user);
                }
            }
        }

        private IContext GetTabContext(Tab tab)
        {
            switch (tab)
            {
                case Tab.Info:
                    return new DragonInfoTabContext();
                case Tab.Battle:
                    return new DragonBattleContext(AnimationContext);
                case Tab.AbilitiesTree:
                    return new DragonAbilitiesTreeContext();
            }

            // Returns null for a value outside the Tab enum.
            return null;
        }

        /// <summary>
        /// Returns a text key per tab and throws for a value outside the enum.
        /// </summary>
        private string GetHelpText(Tab tabToOpen)
        {
            switch (tabToOpen)
            {
                case Tab.Info:
                    return "forms-dragonInfo-infoTabHelp";

                case Tab.Battle:
                    return "forms-dragonInfo-battleTabHelp";

                case Tab.AbilitiesTree:
                    return "forms-dragonInfo-treeTabHelp";

                default:
                    throw new System.ArgumentOutOfRangeException("tabToOpen");
            }
        }
    }
}
