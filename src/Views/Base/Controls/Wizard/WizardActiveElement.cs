/*
 * Component that marks a widget as the wizard target for one Step. It hooks the wizard's UI
 * manager and, when form animation is enabled, the form-animation flag. When the manager reports
 * this Step through GetLastStep and no form is animating, it waits one frame and then opens
 * WizardPopup over the widget. Awake hooks Wizard.OnInitialized. OnEnable or that event subscribes
 * and runs a check, and OnDisable removes every handler.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Controls.Wizard;
using Assets.Views.Common.Binding.Commands;
using Assets.Views.Base.Forms;
using Assets.Views.Base.Popups;
using UnityEngine;
using Assets.Views.Popups;
using Assets.ViewModel.Controls.Wizard;
using Assets.ViewModel;


namespace Assets.Views.Base.Controls.Wizard
{
	public class WizardActiveElement: MonoBehaviour
	{
		public UIWidget Helper;

		public UIWidget Widget;
		public WizardStep Step;

		public NguiOnClickBinding CommadBinding;
		public IUIClick UiClick;

		private Action _callback;

		/// <summary>
		/// Manager captured by Subscribe; while null, checks do nothing and no popup is opened.
		/// </summary>
		private WizardUImanager _currentWizardUi;
		
		public void DoChecking()
		{
			CheckActiveElementChangedState();
		}

		protected void Awake()
		{
			AppViewModel.Wizard.OnInitialized += OnWizardInitialized;
		}
		
		private void OnWizardInitialized()
		{
			Subscribe();
			CheckActiveElementChangedState();
		}
		
		private void Subscribe()
		{
			// Clearing first keeps repeated Subscribe calls from adding the step handler twice.
			Unsubscribe();
			_currentWizardUi = AppViewModel.Wizard.UImanager;
			if (_currentWizardUi != null)
			{
				_currentWizardUi.OnStepActiveElementChanged += CheckActiveElementChangedState;
			}
			
			if(AppViewBase.Instance.Settings.EnableFormAnimation)
				AppViewModel.Forms.Controller.Animating.OnChange += CheckActiveElementChangedState;
		}

		private void Unsubscribe()
		{
			if (_currentWizardUi != null)
			{
				_currentWizardUi.OnStepActiveElementChanged -= CheckActiveElementChangedState;
				_currentWizardUi = null;
			}
			
			// Removed unconditionally; removing a delegate that was never added leaves the event
			// unchanged.
			AppViewModel.Forms.Controller.Animating.OnChange -= CheckActiveElementChangedState;
		}

		
		protected void OnEnable()
		{
			// Removing before adding keeps exactly one handler, even though Awake already added
			// it.
			AppViewModel.Wizard.OnInitialized -= OnWizardInitialized;
			AppViewModel.Wizard.OnInitialized += OnWizardInitialized;
			if (_currentWizardUi == null)
			{
				Subscribe();
			}
			CheckActiveElementChangedState();
		}
		
		protected void OnDisable()
		{
			Unsubscribe();
			AppViewModel.Wizard.OnInitialized -= OnWizardInitialized;
		}
		
		private void CheckActiveElementChangedState()
		{
			if(_currentWizardUi == null) return;
			
			var checkActive = _currentWizardUi.GetLastStep(Step);

			if (Helper != null)
			{
				// The helper follows the step alone, so it shows even while a form animation
				// delays the popup.
				Helper.gameObject.SetActive(checkActive);
			}
			
			checkActive &= !AppViewModel.Forms.Controller.Animating.Value;
			
			if (checkActive)
			{
				// Every passing check starts its own coroutine.
				StartCoroutine(EventHoldOn());
			}
		}
		 public void SetCallback(NguiOnClickBinding command)
		{
			UiClick = command;
			if (UiClick != null)
				_callback = UiClick.Click;
		}

		IEnumerator EventHoldOn()
		{
			yield return null;
			
			// Unsubscribe may clear the manager during the waited frame.
			if(_currentWizardUi != null)
				SetWizardPopupState();
		}
		
		
		public void SetWizardPopupState()
		{
			if (_currentWizardUi != null)
			{
				_currentWizardUi.RemoveLastStep(Step);
			}
			
			// If CommadBinding is null, SetCallback leaves the earlier _callback in place.
			SetCallback(CommadBinding);
			var args = new WizardActiveElementHelper()
			{
				SelectionPosition = transform.position,
				SelectionAreaParent = Widget,
				Scale = 1f,
				ExternalCallback = _callback,
			};
			
			WizardPopup.TryOpen(args);
		}
	}
}
