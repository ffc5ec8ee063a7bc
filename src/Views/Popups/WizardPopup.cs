/*
 * Shows a wizard overlay that highlights one UI widget, shades the area around it and plays step
 * audio when the assistant becomes active. Callers pass a target through the static TryOpen or
 * SetTarget, which put the parameters in a shared static field. If a popup is already open it is
 * refreshed; otherwise a new one is opened. OnOpened registers the instance and subscribes to
 * context events, and SetSelection reads the stored parameters and clears them only after a
 * selection has been placed. Each activation also starts a coroutine that shows the skip button
 * after a delay.
 */
using Assets.Model;
using Assets.Model.Gameplay.Users;
using Assets.ViewModel;
using Assets.ViewModel.Controls.MainScene;
using Assets.ViewModel.Controls.Wizard;
using Assets.Views.Common;
using Assets.Views.Controls.Wizard;
using System;
using System.Collections;
using UnityEngine;
using Assets.Views.Base.Common;
using Assets.ViewModel.Base;
using Sound = Assets.Views.Base.Sound;
using Assets.Views.Base.Controls.Wizard;
using WizardPopupContext = Assets.ViewModel.Popups.WizardPopupContext;

namespace Assets.Views.Popups
{
    public class WizardPopup : Popup<WizardPopupContext>
    {
        /// <summary>
        /// The target's width and height are multiplied by these to size the shade; e.g. a 100x40
        /// widget gives 3300x1400, anchored at -1650,-700 and 1650,700 around the selected area.
        /// </summary>
        private const int WMultiplier = 33;
        private const int HMultiplier = 35;
        /// <summary>
        /// Seconds that DelayCall waits before the skip button is shown.
        /// </summary>
        private const int MaxTimerDuration = 5;

        public UIWidget SelectedArea;
        public UITexture Shade;
        public Sound.MusicPlayer Player;

        /// <summary>
        /// Static, so that TryOpen can hand parameters to a popup instance that does not exist yet;
        /// SetSelection reads them.
        /// </summary>
        private static WizardActiveElementHelper _params;
        /// <summary>
        /// Set in OnOpened and cleared in OnClosed; non-null means a popup is already showing.
        /// </summary>
        private static WizardPopup _currentPopup;

        private IEnumerator _runningCoroutine;

        public override PopupType Type
        {
            get { return PopupType.WizardPopup; }
        }

        /// <summary>
        /// The parameters are stored in both branches, and an open popup is asked to refresh rather
        /// than a second popup being opened.
        /// </summary>
        public static void TryOpen(WizardActiveElementHelper uiParams)
        {
            if (_currentPopup != null)
            {
                _params = uiParams;
                _currentPopup.Context.RefreshPopup();
                return;
            }

            _params = uiParams;
            AppViewModel.Popups.OpenSync(PopupType.WizardPopup);
        }

        /// <summary>
        /// Opens the popup over the target's widget; position and scale place the selection.
        /// </summary>
        public static void SetTarget(GameObject target, Vector3 position, float scale)
        {
            TryOpen(new WizardActiveElementHelper
            {
                SelectionAreaParent = target == null ? null : target.GetComponent<UIWidget>(),
                SelectionPosition = position,
                Scale = scale,
            });
        }

        protected override void OnOpened()
        {
            _currentPopup = this;

            Context.OnRefresh += SetSelection;
            Context.OnAssistentActiveChanged += HandleAssistantActivity;
            if (!Context.UIWasSet)
            {
                SetSelection();
            }
        }

        protected override void OnClosed()
        {
            // Handlers are removed before _currentPopup is cleared, so the next TryOpen opens a
            // fresh popup.
            Context.OnRefresh -= SetSelection;
            Context.OnAssistentActiveChanged -= HandleAssistantActivity;

            _currentPopup = null;
        }

        /// <summary>
        /// Returns early when no parameters are pending; the external callback and UIWasSet are
        /// applied even without a target widget, but _params is cleared only when a target exists.
        /// </summary>
        private void SetSelection() 
        {
            if (_params == null)
            {
                return;
            }

            _currentPopup.Context.SetExternalCallback(_params.ExternalCallback);

            Context.UIWasSet = true;
            if (_params.SelectionAreaParent == null)
            {
                return;
            }

            var width = _params.SelectionAreaParent.width * WMultiplier;
            var height = _params.SelectionAreaParent.height * HMultiplier;

            // In the SectorBuilding step the selection is placed by absolute position and sized
            // from the target plus a 20-unit margin, divided by scale; e.g. a 100x40 target at
            // scale 2 gives a 60x30 area.
            if (AppViewModel.MainScene.Context.Wizard.ActiveWizard.Step == WizardStep.SectorBuilding)
            {
                var sc = _params.Scale;

                var pos = _params.SelectionPosition / sc;
                
                SelectedArea.transform.position = pos;

                SelectedArea.SetDimensions((int)((_params.SelectionAreaParent.width + 20) / sc),
                    (int)((_params.SelectionAreaParent.height + 20) / sc));

                Shade.SetAnchor(SelectedArea.gameObject, (-1 * width) / 2, (-1 * height) / 2, (width / 2), (height / 2));
                Shade.ResetAnchors();
            }
            else
            {
                // Other steps anchor the selection to the target with a 5-unit margin on each
                // side, and the shade is moved onto it.
                SelectedArea.SetAnchor(_params.SelectionAreaParent.gameObject, -5, -5, 5, 5);

                Shade.transform.position = SelectedArea.transform.position;
                Shade.SetAnchor(SelectedArea.gameObject, (-1 * width) / 2, (-1 * height) / 2, (width / 2), (height / 2));
                Shade.ResetAnchors();
            }

            _params = null;
        }

        private void HandleAssistantActivity(WizardStep step, bool isActive)
        {
            // Any pending timer and any playing clip are stopped first, so each activation change
            // starts from a clean state.
            StopTimerCoroutine();
            if (Player.AudioSource.isPlaying)
            {
                Player.AudioSource.Stop();
            }

            // When the assistant is inactive or sound is disabled locally, nothing restarts, so
            // the skip-button timer does not start either.
            if (!isActive
                || AppModel.Settings.SoundEnabledLocal == SettingState.Disabled)
            {
                return;
            }

            // The timer starts even when NeedPlaySound is false or no clip is found for the step.
            _runningCoroutine = DelayCall();
            StartCoroutine(_runningCoroutine);

            if (!Context.NeedPlaySound)
            {
                return;
            }

            var clip = WizardSoundLoader.GetAudioClip(step);
            if (clip == null)
            {
                return;
            }

            Player.AudioSource.clip = clip;
            Player.AudioSource.Play();
        }

        private void StopTimerCoroutine()
        {
            if (_runningCoroutine == null)
            {
                return;
            }
            StopCoroutine(_runningCoroutine);
            _runningCoroutine = null;
        }

        /// <summary>
        /// After MaxTimerDuration seconds, shows the skip button through the context unless
        /// StopTimerCoroutine stopped it first.
        /// </summary>
        private IEnumerator DelayCall()
        {
            yield return new WaitForSeconds(MaxTimerDuration);
        
            Context.SetSkipButtonVisibility();
        }
    }
}
