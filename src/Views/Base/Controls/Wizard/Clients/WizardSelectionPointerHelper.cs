/*
 * Turns a Behaviour off during wizard steps not listed for this client, and leaves it on
 * otherwise. It is forced on whenever no wizard is active and when the client is disabled.
 */
using System;
using Assets.Views.Base.Common;
using Assets.Views.Base.Common.Misc;
using Assets.Views.Base.Popups;
using UnityEngine;

namespace Assets.Views.Base.Controls.Wizard.Clients
{
	public class WizardSelectionPointerHelper : WizardStepClient
	{
		public Behaviour Component;
		
		#region Overrides of WizardStepClient
		protected override void HandleWrongStep()
		{
			Apply( false );
		}
		protected override void OnDisabled()
		{
			Apply( true );
		}
		protected override void ProcessIfNoWizards()
		{
			Apply( true );
		}
		protected override void RunImplementation( Action callback )
		{
			Apply( true );
		}
		protected void Apply( bool value )
		{
			// With no active wizard, the wrong-step case cannot turn the component off.
			if( !SingletonBehavior< WizardManager >.Instance.HasActiveWizard )
				value = true;
				
			if( Component != null )
				Component.enabled = value;
		}
		#endregion
	}
}
