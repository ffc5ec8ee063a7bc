/*
 * Hides an NGUI panel by setting its alpha to 0 and shows it at alpha 1, leaving the GameObject
 * active. GentlyDisabled reflects which of the two calls came last.
 */
using Assets.ViewModel.Base.Common.Navigation;
using UnityEngine;

namespace Assets.Views.Controls.MainScene.Navigation
{
    [RequireComponent(typeof(UIPanel))]
    public class UIPanelGentlyDisabler : MonoBehaviour, IGentlyDisabler
    {
        private UIPanel _panel;

        /// <summary>
        /// Looks up the panel on first use and caches it, and RequireComponent ensures a UIPanel is
        /// present.
        /// </summary>
        private UIPanel Panel { get { return _panel ?? (_panel = GetComponent<UIPanel>()); } }

        public bool GentlyDisabled { get; private set; }

        public void EnableGently()
        {
            GentlyDisabled = false;

            this.Panel.alpha = 1;
        }

        public void DisableGently()
        {
            GentlyDisabled = true;

            this.Panel.alpha = 0;
        }
    }
}
