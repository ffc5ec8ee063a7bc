/*
 * Applies a layer state to every IGentlyDisabler under this transform, inactive children included,
 * then records the state in Active.
 */
using Assets.Model.Common.Logging;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.Views.Base.Controls.MainScene.Navigation;
using UnityEngine;
using Assets.ViewModel.Common.Navigation;

namespace Assets.Views.Base.Common.Misc.Managing
{
	public class LayerGentlyDisabler : MonoBehaviour, ILayerStateHandler
	{
		public int MaxSearchDepth = -1;
		public bool Active { get; private set; }

		public LayerGentlyDisabler()
		{
			// Active starts true before any state is applied.
			Active = true;
		}

		public void ApplyLayerState(bool state)
		{
			var disablers = transform.GetComponentsInChildren(typeof (IGentlyDisabler), true);
			foreach (Component comp in disablers)
			{
				var disabler = comp as IGentlyDisabler;
				// Equals(null) catches destroyed Unity components that still exist as managed
				// references.
				if (disabler == null || disabler.Equals(null))
				{
					continue;
				}
				if (state)
				{
					disabler.EnableGently();
				}
				else
				{
					disabler.DisableGently();
				}
			}
			Active = state;
		}
	}
}
