/*
 * Shows the active wizard step as a popup by copying its parameters into bindable properties that
 * the view watches. While enabled, the context listens to the wizard manager's refresh event and
 * marks itself dirty. Refresh then copies the flags, the arrow and the text from the active
 * wizard's Parameters and raises OnRefresh, or closes the popup when no wizard is active. User
 * actions from the view (click, continue, skip, close) change these properties locally and pass on
 * to the wizard manager or to a one-shot external callback. Refresh resets the click guard, so
 * each refresh lets one OnClick run its callbacks.
 */
using System;
using Assets.Dependencies.Helpers;
using Assets.Model;
using Assets.Model.Gameplay;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls.Wizard;
using Assets.ViewModel.Base;

namespace Assets.ViewModel.Popups
{
    public class WizardPopupContext : PopupContextRefreshable<WizardPopupContext>
    {
        /// <summary>
        /// Starts true, so the UI stays locked until the first Refresh copies the wizard's LockUi
        /// value.
        /// </summary>
        public readonly BoolProperty LockUi = new BoolProperty(true);
        public readonly BoolProperty ShowClickableBlocker = new BoolProperty();
        public readonly BoolProperty ShowClickableBlocker2 = new BoolProperty();
        public readonly BoolProperty EnableSelectionArea = new BoolProperty();
        public readonly BoolProperty ShadeUi = new BoolProperty();
        public readonly BoolProperty ShowArrow = new BoolProperty();
        public readonly BoolProperty ShowNavigation = new BoolProperty();
        public readonly BoolProperty ShowAssistant = new BoolProperty();
        public readonly BoolProperty ShowFullShade = new BoolProperty();
        public readonly BoolProperty ShowSkipButton = new BoolProperty();
        public readonly BoolProperty ShowCloseButton = new BoolProperty();
        public readonly BoolProperty ShowNextButton = new BoolProperty();
        public readonly BoolProperty ShowNextButton2 = new BoolProperty();

        //arrows
        public readonly IntProperty ArrowIndex = new IntProperty();

        //Text
        public readonly StringProperty Text = new StringProperty();

        /// <summary>
        /// One-shot action that OnClick runs after the wizard callback and then clears;
        /// SetExternalCallback replaces any pending one.
        /// </summary>
        private Action ExternalCallback;
        /// <summary>
        /// Stays true unless Refresh runs while nothing is subscribed to OnRefresh; it is then
        /// false, meaning the current property values were never pushed through OnRefresh.
        /// </summary>
        public bool UIWasSet = true;

        public event Action OnRefresh;
        public event Action<WizardStep, bool> OnAssistentActiveChanged;
        /// <summary>
        /// Set by OnClick and cleared by Refresh; while it is set, further clicks are ignored
        /// except during the Outro step.
        /// </summary>
        private bool _callbackInited;

        public bool NeedPlaySound { get; private set; }

        /// <summary>
        /// Declared without explicit values, so Top, Right, Bottom and Left are 0 to 3.
        /// </summary>
        public enum ArrowType
        {
            Top,
            Right,
            Bottom,
            Left
        }

        protected override void Set() { }

        /// <summary>
        /// The handlers added here are removed in OnDisabled, so a disabled popup receives neither
        /// wizard refreshes nor assistant changes.
        /// </summary>
        protected override void OnEnabled()
        {
            GetWizardManager().OnRefresh += RefreshPopup;
            ShowAssistant.OnChange += RiseAssistentActiveChanged;
        }

        protected override void OnDisabled()
        {
            GetWizardManager().OnRefresh -= RefreshPopup;
            ShowAssistant.OnChange -= RiseAssistentActiveChanged;
        }

        /// <summary>
        /// Does not copy parameters itself; marking the context dirty leaves that work to Refresh.
        /// </summary>
        public void RefreshPopup()
        {
            this.MarkAsDirty();
        }

        private WizardManager GetWizardManager()
        {
            return AppViewModel.MainScene.Context.Wizard;
        }

        public void SetExternalCallback(Action callback)
        {
            ExternalCallback = callback;
        }

        protected override void Refresh(UserReadContext user)
        {
            // Each refresh re-arms OnClick for the new step.
            _callbackInited = false;

            // With no active wizard there is nothing to show, so the popup closes instead of
            // repopulating.
            if (!GetWizardManager().HasAnActiveWizard)
            {
                Close(false);
                return;
            }

            var wizardParams = GetWizardManager().ActiveWizard.Parameters;
            // Null parameters leave every property at its previous value and skip OnRefresh, so
            // UIWasSet is left as it was.
            if (wizardParams == null)
                return;

            NeedPlaySound = wizardParams.NeedPlaySound;
            ShowAssistant.Set(wizardParams.ShowAssistant);
            LockUi.Set(wizardParams.LockUi);
            ShowClickableBlocker.Set(wizardParams.ShowClickableBlocker);
            ShowClickableBlocker2.Set(wizardParams.ShowClickableBlocker2);
            EnableSelectionArea.Set(wizardParams.EnableSelectionArea);
            ShadeUi.Set(wizardParams.ShadeUi);
            ShowFullShade.Set(wizardParams.ShowFullShade);

            ShowSkipButton.Set(wizardParams.ShowSkipButton);
            ShowNextButton.Set(wizardParams.ShowNextButton);
            ShowNextButton2.Set(wizardParams.ShowNextButton2);
            ShowCloseButton.Set(wizardParams.ShowCloseButton);

            // The arrow is shown only when a type is given, and ArrowIndex is then set to its
            // numeric value; without one, ArrowIndex keeps its last value.
            ShowArrow.Set(wizardParams.NavArrowType != null);
            if (wizardParams.NavArrowType != null)
                ArrowIndex.Set((int) wizardParams.NavArrowType.Value);

            ShowNavigation.Set(wizardParams.ShowNavigation);

            Text.Set(wizardParams.Text);

            //Refresh can be called before view has been completely set. If so - UIWasSet flag must be set
            if (OnRefresh != null)
            {
                OnRefresh();
            } else
            {
                UIWasSet = false;
            }
        }

        private void RiseAssistentActiveChanged()
        {
            // Reports the active wizard's current step together with the new ShowAssistant value.
            if (OnAssistentActiveChanged != null)
                OnAssistentActiveChanged(GetWizardManager().ActiveWizard.Step, ShowAssistant.Value);
        }

        /// <summary>
        /// Changes only LockUi and ShowClickableBlocker; ShowSkipButton stays as Refresh set it.
        /// </summary>
        public void SetSkipButtonVisibility()
        {
            LockUi.Set(false);
            ShowClickableBlocker.Set(true);
        }

        public void OnClick()
        {
            // Example: a second click on a normal step returns here, while on the Outro step every
            // click passes.
            if (_callbackInited && GetWizardManager().ActiveWizard.Step != WizardStep.Outro)
                return;

            EnableSelectionArea.Set(false);

            // The shade and navigation resets apply only when the step has a wizard callback, and
            // they happen before that callback runs, so it sees the updated state.
            if (GetWizardManager().ActiveWizard.Parameters.WizardCallback != null)
            {
                if (GetWizardManager().ActiveWizard.Parameters.ResetShadeAfterClick)
                {
                    ShadeUi.Set(false);
                    ShowNavigation.Set(false);

                    ShowFullShade.Set(true);
                }
                if (GetWizardManager().ActiveWizard.Parameters.ResetSelectionAreaAfterClick)
                {
                    ShowNavigation.Set(false);
                }
                GetWizardManager().ActiveWizard.Parameters.WizardCallback();
            }

            if (ExternalCallback != null)
            {
                // The field is cleared after the call, so a callback registered during this call
                // is discarded as well.
                ExternalCallback();
                ExternalCallback = null;
            }

            _callbackInited = true;
        }

        /// <summary>
        /// Hides the assistant and the interactive layers but leaves the shading and LockUi as they
        /// are; OnClose builds on this.
        /// </summary>
        public void OnHideAssistant()
        {
            EnableSelectionArea.Set(false);
            ShowNavigation.Set(false);
            ShowClickableBlocker.Set(false);
            ShowAssistant.Set(false);
        }

        public void OnClosePopup()
        {
            AppViewModel.Popups.CloseSync(PopupType.WizardPopup);
        }

        public void SkipVizard()
        {
            // Ends the whole wizard through the manager instead of advancing one step.
            GetWizardManager().SkipWizard();
        }

        public void OnBlockerClick()
        {
            // A click on the clickable blocker skips the whole wizard.
            SkipVizard();
        }

        public void OnContinue()
        {
            // The post-continue values come from the manager's Utils and are applied before
            // SetNextStepExternally advances the step.
            ShowFullShade.Set(GetWizardManager().Utils.ShowFullShadeAfterContinue);
            ShowClickableBlocker.Set(GetWizardManager().Utils.EnableClickableBlockerAfterContinue);
            ShowAssistant.Set(GetWizardManager().Utils.ShowAssistanAfterContinue);
            LockUi.Set(GetWizardManager().Utils.GetUILockStatus());

            GetWizardManager().Utils.SetNextStepExternally();
        }

        public void OnContinue2()
        {
            // Only hides the clickable blocker before advancing through the second continue path;
            // shade, assistant and lock stay unchanged.
            ShowClickableBlocker.Set(false);

            GetWizardManager().Utils.SetNextStepExternally2();
        }

        public void OnClose()
        {
            // Beyond what OnHideAssistant clears, this also removes the full shade.
            OnHideAssistant();
            ShowFullShade.Set(false);
            ShowClickableBlocker.Set(false);
        }
    }
}
