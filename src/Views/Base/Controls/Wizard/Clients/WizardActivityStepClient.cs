/*
 * Turns a target on or off according to whether the current wizard step matches this client. It
 * shows the target on a matching step and hides it on a wrong step or when there is no wizard.
 * Invert flips both results.
 */
using System;
using UnityEngine;

namespace Assets.Views.Base.Controls.Wizard.Clients
{
	public class WizardActivityStepClient : WizardStepClient
	{
		public GameObject Target;
		public Component Component;
		public bool Invert;
		
		
		protected override void HandleWrongStep()
		{
			Apply( false );
		}
		protected override void RunImplementation( Action callback )
		{
			Apply( true );
		} 
		protected override void ProcessIfNoWizards()
		{
			Apply( false ); //if wizard disabled, we have to hide focus
		}
		
		
		protected void Apply( bool value )
		{
			// When Target is set, it wins. The Component is used only if it is a Behaviour,
			// because only a Behaviour has an enabled flag.
			var behaviour = Component as Behaviour;
			if( Target )
			{
				Target.SetActive( Invert
					? !value 
					: value );
			}
			else if( Component && behaviour != null )
			{
				behaviour.enabled = Invert
					? !value 
					: value;
			}
			else
			{
				Debug.LogWarning( "WizardActivityStepClient. No activity target was set!", gameObject );
			}
		}
	}
}
