/*
 * Lets a click advance the wizard only after this client's step has run. Unless AllowOnlyClick is
 * set, it also points the wizard popup at Target.
 */
using System;
using Assets.Views.Base.Common;
using Assets.Views.Base.Common.Misc;
using Assets.Views.Base.Popups;
using UnityEngine;
using Assets.Views.Popups;

namespace Assets.Views.Base.Controls.Wizard.Clients
{
	public class WizardPopupActiveElement : WizardStepClient
	{
		public GameObject Target;
		public bool AllowOnlyClick;
		public bool DenyClick;
		/// <summary>
		/// True from the start of a matching step until a click uses it or the component is
		/// disabled.
		/// </summary>
		private bool _targetSet;
		
		
		#region Overrides of WizardClient
		protected override void OnDisabled()
		{
			_targetSet = false;
		}
		#endregion
		
		protected void OnClick()
		{
			// Clearing the flag after the call means each started step advances the wizard at most
			// once.
			if( DenyClick || !_targetSet )
				return;

			SingletonBehavior< WizardManager >.Instance.MakeExplicitCall( SingletonBehavior< WizardManager >.Instance.ActiveWizardStepId );
			_targetSet = false;
		}
		
		
		
		#region Overrides of WizardStepClient
		protected override void RunImplementation( Action callback )
		{
			_targetSet = true;
			
			if( AllowOnlyClick )
				return;
			
			WizardPopup.SetTarget( Target, Vector3.zero, 1 );
		}
		#endregion
	}
}
