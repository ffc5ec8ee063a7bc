/*
 * Shows Target when a matching wizard step runs and hides it again when the component is disabled.
 */
using System;
using Assets.Views.Base.Common;
using Assets.Views.Base.Common.Misc;
using Assets.Views.Base.Popups;
using UnityEngine;

namespace Assets.Views.Base.Controls.Wizard.Clients
{
	public class WizardPopupItemActive : WizardStepClient
	{
		public GameObject Target;
		
		protected override void RunImplementation( Action callback )
		{
			if( Target == null ) 
				return;

			Target.SetActive( true );
		}

		/// <summary>
		/// A wrong step does not hide Target; only disabling does.
		/// </summary>
		protected override void OnDisabled()
		{
			if( Target == null ) 
				return;
			Target.SetActive( false );
		}
	}
}
