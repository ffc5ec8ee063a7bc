/*
 * Keeps this component's GameObject inactive from startup onward.
 */
using UnityEngine;

namespace Assets.Views.Base.Common.Misc {
    public class OnlyProfilerAndWinSwitcher: MonoBehaviour {
        protected void Awake() {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Runs on every reactivation, so any later attempt to enable the object is undone at once.
        /// </summary>
        protected void OnEnable() {
            gameObject.SetActive(false);
        }
    }
}
