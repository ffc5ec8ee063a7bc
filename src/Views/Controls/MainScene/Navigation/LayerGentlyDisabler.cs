/*
 * Layer state handler that shows or hides a whole subtree. It calls the gentle enable or disable
 * on every IGentlyDisabler below it, including those on inactive objects, and records the applied
 * state in Active.
 */
using Assets.ViewModel.Base.Common.Navigation;
using UnityEngine;

namespace Assets.Views.Controls.MainScene.Navigation
{
    public class LayerGentlyDisabler : MonoBehaviour, ILayerStateHandler
    {
        public int MaxSearchDepth = -1;

        public LayerGentlyDisabler()
        {
            // Starts as true, so a layer counts as active until a state is applied.
            Active = true;
        }

        public bool Active { get; private set; }

        public void ApplyLayerState(bool state)
        {
            var disablers = transform.GetComponentsInChildren(typeof(IGentlyDisabler), true);

            for (int i = 0; i < disablers.Length; i++)
            {
                var disabler = disablers[i] as IGentlyDisabler;
                // The Equals(null) test catches components Unity has already destroyed, because
                // Unity's equality treats those as null.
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
