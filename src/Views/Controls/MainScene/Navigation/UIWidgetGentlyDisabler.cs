/*
 * Hides and shows a single UIWidget through its alpha, in the same way as the panel version, and
 * keeps GentlyDisabled in step.
 */
using Assets.ViewModel.Base.Common.Navigation;
using UnityEngine;

namespace Assets.Views.Controls.MainScene.Navigation
{
    [RequireComponent(typeof(UIWidget))]
    public class UIWidgetGentlyDisabler : MonoBehaviour, IGentlyDisabler
    {
        private UIWidget _rect;

        private UIWidget Rect { get { return _rect ?? (_rect = GetComponent<UIWidget>()); } }

        public bool GentlyDisabled { get; private set; }

        public void EnableGently()
        {
            GentlyDisabled = false;

            this.Rect.alpha = 1;

            // After alpha is restored, every active UIPanel in the subtree is refreshed. Disabling
            // does not do this step.
            foreach (var panel in this.GetComponentsInChildren<UIPanel>())
            {
                panel.Refresh();
            }
        }

        public void DisableGently()
        {
            GentlyDisabled = true;

            this.Rect.alpha = 0;
        }
    }
}
