/*
 * Base step client. It listens for active-step changes on the wizard manager and checks whether
 * the new step is in RunOnSteps. A match runs RunImplementation, and by default that asks the
 * manager to advance. No match calls HandleWrongStep.
 */
using System;
using System.Collections.Generic;
using Assets.Views.Base.Common;
using Assets.Views.Base.Common.Misc;
using UnityEngine;

namespace Assets.Views.Base.Controls.Wizard.Clients
{
	public class WizardStepClient : WizardClient
	{
		/// <summary>
		/// When empty, the client ignores every wizard change.
		/// </summary>
		[ WizardEnumsHelpers.WizardStepIdAsInt ] public List<int> RunOnSteps;
		
		/// <summary>
		/// Position of the active step within RunOnSteps, or -1. Subclasses use it to index lists
		/// kept parallel to RunOnSteps.
		/// </summary>
		protected int ActiveStepIndex;


		#region Overrides of WizardClient
		protected sealed override void WizardChanged()
		{
			if( RunOnSteps.Count == 0 )
				return;

			// After ProcessIfNoWizards, the step lookup below still runs, so a subclass may also
			// get HandleWrongStep.
			if( !SingletonBehavior< WizardManager >.Instance.HasActiveWizard 
				|| SingletonBehavior< WizardManager >.Instance.ActiveWizardStepId < 0 )
			{
				ProcessIfNoWizards();
			}

			ActiveStepIndex = RunOnSteps.IndexOf( SingletonBehavior< WizardManager >.Instance.ActiveWizardStepId );
			if( ActiveStepIndex < 0 )
			{
				HandleWrongStep();
				return;
			}
			

			RunImplementation( OnRunFinished );
		}
		protected sealed override void Subscribe()
		{
			SingletonBehavior< WizardManager >.Instance.ActiveWizardStepsChanged += WizardChanged;
		}
		protected sealed override void Unsubscribe()
		{
			SingletonBehavior< WizardManager >.Instance.ActiveWizardStepsChanged -= WizardChanged;
		}
		#endregion



		protected virtual void HandleWrongStep()
		{}
		protected virtual void ProcessIfNoWizards()
		{}
		/// <summary>
		/// Passed as the callback to RunImplementation. Calling it finishes the step for the
		/// currently active id.
		/// </summary>
		private void OnRunFinished()
		{
			SingletonBehavior< WizardManager >.Instance.MakeExplicitCall( SingletonBehavior< WizardManager >.Instance.ActiveWizardStepId );
		}
		/// <summary>
		/// The default finishes the step at once. Overrides decide whether and when to call the
		/// callback.
		/// </summary>
		protected virtual void RunImplementation( Action callback )
		{
			callback();
		}
	}
}
