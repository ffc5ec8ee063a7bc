/*
 * Links a wizard step to a TabManager. Running the step with SwitchTab selects TabToSwitch. The
 * other actions work through HandleTab, subscribed between OnEnabled and OnDisabled. On each tab
 * change during one of RunOnSteps, HideWizard closes the popup when the selected tab is not
 * TargetTab. ShowOnlyForCurrentTab does the same and also reshows the popup when the selected tab
 * is TargetTab.
 */
using Assets.Views.Base.Common.Misc;
using UnityEngine;
using Assets.Views.Controls;

namespace Assets.Views.Base.Controls.Wizard.Clients
{
    public class WizardTabClient : WizardStepClient
    {
        #region Fields

        public TabManager TabManager;
        public ActionType Action;
        public int TargetTab;
        public int TabToSwitch;

        #endregion

        #region Methods

        protected void Awake()
        {
            // Fails early because every handler dereferences TabManager without a check.
            if (TabManager == null) throw new System.InvalidOperationException("WizardTabClient.TabManager required!");
        }

        protected override void OnDisabled()
        {
            TabManager.OnSelectedIndexChanged -= HandleTab;
        }

        protected override void OnEnabled()
        {
            TabManager.OnSelectedIndexChanged += HandleTab;
        }

        private void HandleTab()
        {
            // Tab changes outside the listed steps leave the popup alone.
            if (!RunOnSteps.Contains(SingletonBehavior<WizardManager>.Instance.ActiveWizardStepId)) return;

            switch (Action)
            {
                case ActionType.HideWizard:
                    if (TabManager.SelectedIndex != TargetTab) SingletonBehavior<WizardManager>.Instance.Popup.CloseSync();
                    break;
                case ActionType.ShowOnlyForCurrentTab:
                    if (TabManager.SelectedIndex != TargetTab) SingletonBehavior<WizardManager>.Instance.Popup.CloseSync();
                    else SingletonBehavior<WizardManager>.Instance.ShowWizardPopup();
                    break;
            }
        }

        protected override void RunImplementation(System.Action callback)
        {
            // Only SwitchTab acts here, and the callback is not invoked.
            if (Action == ActionType.SwitchTab) TabManager.SelectedIndex = TabToSwitch;
        }

        #endregion

        #region Nested type

        public enum ActionType { SwitchTab, HideWizard, ShowOnlyForCurrentTab}
        
        #endregion        
    }
}
