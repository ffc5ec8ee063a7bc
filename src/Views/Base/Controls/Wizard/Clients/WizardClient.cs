/*
 * Base for components that follow the wizard manager. On enable it subscribes at once if the
 * manager exists and reacts to the current state. Otherwise it waits for the static Created event.
 * Disabling always removes both the Created handler and the manager subscription.
 */
using UnityEngine;
using Assets.Views.Base.Common.Misc;

namespace Assets.Views.Base.Controls.Wizard.Clients
{
	public abstract class WizardClient : MonoBehaviour
	{
		#region Abstract
		protected abstract void WizardChanged();
		protected abstract void Subscribe();
		protected abstract void Unsubscribe();
		#endregion


		protected void OnEnable()
		{
			// If the manager is missing now, subscription is put off until it is created. In that
			// case WizardChanged is not called here.
			if( !SubscribeImpl() )
				WizardManager.Created += DelayedSubscribe;
			else
				WizardChanged();

			OnEnabled();
		}
		protected void OnDisable()
		{
			UnsubscribeImpl();

			OnDisabled();
		}
		protected virtual void OnEnabled() {}
		protected virtual void OnDisabled() {}

		
		private void DelayedSubscribe()
		{
			// Unsubscribing first removes the Created handler and avoids a double subscription.
			// WizardChanged is not called, so the client reacts from the next step change on.
			UnsubscribeImpl();
			SubscribeImpl();
		}
		private bool SubscribeImpl()
		{
			if( SingletonBehavior< WizardManager >.Instance == null )
				return false;
			
			Subscribe();
			return true;
		}
		private void UnsubscribeImpl()
		{
			WizardManager.Created -= DelayedSubscribe;

			if( SingletonBehavior< WizardManager >.Instance != null )
				Unsubscribe();
		}
	}
}
