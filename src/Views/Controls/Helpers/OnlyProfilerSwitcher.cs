/*
 * Keeps its GameObject inactive, switching it off on Awake and on every enable.
 */
using UnityEngine;
namespace Assets.Views.Controls.Helpers
{
    public class OnlyProfilerSwitcher : MonoBehaviour
    {
        protected void Awake()
        {
            gameObject.SetActive(false);
        }

        protected void OnEnable()
        {
            // Undoes any later reactivation.
            gameObject.SetActive(false);
        }
    }
}
