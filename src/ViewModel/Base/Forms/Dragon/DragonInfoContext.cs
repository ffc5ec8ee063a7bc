/*
 * Form with three tabs (info, battle and ability tree), each a child context built in the
 * constructor in the order of the Tab enum, so a tab's index equals its enum value. When disabled,
 * the form saves the open tab in CurrentState, and it restores that tab on the first Refresh after
 * being enabled. On every tab change it updates the help text and whether the dragon is shown, and
 * on normalized ticks it refreshes the tab indicator flags. It shares one
 * DragonInfoAnimationContext with the battle tab.
 */
using System;
using System.Linq;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Dragon.Commands;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Base.Common;
using Assets.ViewModel.Common;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Contextes.Tabs;
using Assets.Model;
using Assets.ViewModel.Stormfall.Common;
using Assets.ViewModel.Stormfall.Forms.Dragon;

namespace Assets.ViewModel.Base.Forms.Dragon
{
    public class DragonInfoContext : FormContext<DragonInfoContext.State>
    {
        public class State
        {
            public Tab TabToOpen;

            public State()
                : this(Tab.Info)
            {
            }

            public State(Tab tabToOpen)
            {
                TabToOpen = tabToOpen;
            }
        }

        public enum Tab
        {
            Info,
            Battle,
            AbilitiesTree
        }

        // Property helpers
        public TabsContext Tabs;
        public readonly BoolProperty CanResearchAbilityNow = new BoolProperty();
        public readonly BoolProperty CanActivateDragon = new BoolProperty();
        public readonly BoolProperty HasEnergyForBattle = new BoolProperty();
        /// <summary>
        /// The same instance is passed into DragonBattleContext, so battle hits drive this form's
        /// animation.
        /// </summary>
        public readonly DragonInfoAnimationContext AnimationContext = new DragonInfoAnimationContext();

        // Variables
        private bool _dirtyTab;
        private DateTime _currentDate;
        /// <summary>
        /// Separate from the battle tab's own guard, so the form and the battle tab can each have
        /// one refresh request in flight.
        /// </summary>
        private bool _isHitsOrDragonRefreshSent;

        public DragonInfoContext()
        {
            // GetValues returns Info, Battle and AbilitiesTree as 0, 1 and 2, which makes ctx[i]
            // the context of the tab whose value is i.
            var tabs = (Tab[])Enum.GetValues(typeof(Tab));
            var ctx = new IContext[tabs.Length];
            for (var i = 0; i < tabs.Length; i++)
            {
                ctx[i] = GetTabContext(tabs[i]);
            }

            Tabs = new TabsContext(ctx);
        }

        protected override void Initialize(UserReadContext user)
        {
            TitleText.Set(StaticData.GetObjectType((int)DynamicResourceType.Dragon).Name);
            CheckEmptyState();
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Dragon.OnChanged);
            // Unlike the battle tab, this form always subscribes to normalized ticks.
            Subscriber.EnableOnNormalized(user);
        }

        protected override void OnEnabled()
        {
            // Makes the next Refresh apply CurrentState.TabToOpen.
            _dirtyTab = true;
            Tabs.OnTabIndexChange += OnTabChange;
        }

        protected override void OnDisabled()
        {
            // Saving the current index means reopening the form returns to the same tab.
            CurrentState.TabToOpen = (Tab)Tabs.Index;
            Tabs.OnTabIndexChange -= OnTabChange;
        }

        protected override void Refresh(UserReadContext user)
        {
            CheckEmptyState();

            if (_dirtyTab)
            {
                // The saved tab is applied only once per enable, so later refreshes keep the tab
                // the user picked.
                Tabs.Index = (int)CurrentState.TabToOpen;
                _dirtyTab = false;
            }

            OnTabChange(user);
        }

        protected override void RefreshOnNormalized(UserReadContext user)
        {
            base.RefreshOnNormalized(user);

            DragonHelpers.CheckAndExecuteDragonRefreshing(user, ref _currentDate, ExecuteHitsRefreshing);
            UpdateTabIndicators(user);
        }

        public void ExecuteHitsRefreshing()
        {
            if (_isHitsOrDragonRefreshSent)
                return;

            // Set before Execute, so a command that finishes synchronously still clears it.
            _isHitsOrDragonRefreshSent = true;

            var cmd = new DragonRefreshMonsterCmd();
            cmd.IfFinished(c =>
            {
                _isHitsOrDragonRefreshSent = false;
                MarkAsDirtyAndResubscribe();
            })
                .Execute();
        }

        private void UpdateTabIndicators(UserReadContext user)
        {
            //нужно для обновления состояния таба без полного переоткрытия формы
            CanResearchAbilityNow.Set(user.Dragon.CanResearchAbilityNow());
            // A dragon can be activated only while it is inactive and has at least one selected
            // ability.
            CanActivateDragon.Set(!user.Dragon.IsActive() && user.Dragon.SelectedAbilities.Any());
            HasEnergyForBattle.Set(user.Dragon.HasBattle());
        }

        private void OnTabChange(UserReadContext user)
        {
            var tab = (Tab)Tabs.Index;

            HelpText.Set(GetHelpText(tab));
            // The dragon is hidden on the battle tab, where the monster model occupies the shared
            // animation context.
            AnimationContext.ShowDragon.Set(tab != Tab.Battle);

            if (tab == Tab.Info)
            {
                AnimationContext.SetDragonAnimationState(user);
            }

            UpdateTabIndicators(user);
        }

        /// <summary>
        /// Parameterless overload for the OnTabIndexChange event; it reads the user itself and
        /// passes it to the main overload.
        /// </summary>
        private void OnTabChange()
        {
            using (var serverUser = AppModel.ReadUserOrUseCurrent())
                OnTabChange(serverUser);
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
                default:
                    // Every current Tab value is handled above, so this branch is reached only for
                    // values outside the enum.
                    return null;
            }
        }

        private static string GetHelpText(Tab tabToOpen)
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
                    // Tab values outside the enum throw instead of setting an empty help key.
                    throw new ArgumentOutOfRangeException("tabToOpen");
            }
        }
    }
}
