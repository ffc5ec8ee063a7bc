/*
 * Switches a CameraZoom component on or off from the wizard's state. Until the wizard reports
 * initialization, _canSubscribe stays false and no check or OnRefresh subscription happens; from
 * then on, enabling the object and each wizard refresh re-evaluate DisableCase.
 */
using Assets.ViewModel;
using Assets.ViewModel.Controls.Wizard;
using UnityEngine;

namespace Assets.Views.Controls
{
	public class ZoomDisabler : MonoBehaviour
	{
		public enum DisableCases
		{
			None,
			WizardIntroStep,
		}

		public CameraZoom ZoomScript;
		public DisableCases DisableCase;

		private bool _canSubscribe;

		protected void Awake()
		{
			if (AppViewModel.MainScene.Context.Wizard.Initialized == false)
			{
				AppViewModel.MainScene.Context.Wizard.OnInitialized += OnWizardInitialized;
			}
			else
			{
				_canSubscribe = true;
			}
		}

		protected void OnDestroy()
		{
			AppViewModel.MainScene.Context.Wizard.OnInitialized -= OnWizardInitialized;
		}

		protected void OnEnable()
		{
			Subscribe();
			CheckDisableCase();
		}

		protected void OnDisable()
		{
			Unsubscribe();
		}

		private void OnWizardInitialized()
		{
			_canSubscribe = true;
			Subscribe();
			CheckDisableCase();
		}

		private void CheckDisableCase()
		{
			if (!_canSubscribe)
			{
				return;
			}
			if (DisableCase == DisableCases.None)
			{
				return;
			}
			if (ZoomScript == null)
			{
				return;
			}
			bool result = true;
			switch (DisableCase)
			{
				case DisableCases.WizardIntroStep:
					result = GetWizardIntroStepDisables();
					break;
			}
			// Written on every check, so zoom is turned back on as soon as the condition clears.
			ZoomScript.enabled = result;
		}

		private void Subscribe()
		{
			if (!_canSubscribe)
			{
				return;
			}
			// Only the wizard intro case needs refresh events; None never subscribes.
			if (DisableCase == DisableCases.WizardIntroStep)
			{
				AppViewModel.MainScene.Context.Wizard.OnRefresh += CheckDisableCase;
			}
		}

		private void Unsubscribe()
		{
			AppViewModel.MainScene.Context.Wizard.OnRefresh -= CheckDisableCase;
		}

		/// <summary>
		/// Returns the value for ZoomScript.enabled: true when no wizard is active or it has
		/// reached Outro, false during any other active step.
		/// </summary>
		private bool GetWizardIntroStepDisables()
		{
			if (AppViewModel.MainScene.Context.Wizard.ActiveWizard == null)
			{
				return true;
			}
			return !AppViewModel.MainScene.Context.Wizard.HasAnActiveWizard ||
					AppViewModel.MainScene.Context.Wizard.ActiveWizard.Step == WizardStep.Outro;
		}
	}
}
