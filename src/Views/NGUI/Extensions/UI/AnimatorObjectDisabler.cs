/*
 * Switches a target GameObject on and off through two public methods, logging at Awake when Target
 * or Animator is unassigned; both methods do nothing without a target.
 */
using System.Reflection;
using Assets.Dependencies.Logging;
using UnityEngine;
using Assets.Model.Common.Logging;

namespace Assets.Views.NGUI.Extensions.UI
{
    public class AnimatorObjectDisabler : MonoBehaviour
    {
        public GameObject Target;
        public Animator Animator;

        protected static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private void Awake()
        {
            if (Target == null)
            {
                Log.Debug("AnimatorObjectDisabler: target object is NULL");
            }

            if (Animator == null)
            {
                Log.Debug("AnimatorObjectDisabler: Animator is NULL");
            }
        }

        public void EnableObject()
        {
            if (Target == null)
            {
                return;
            }
            
            Target.SetActive(true);
        }

        public void DisableObject()
        {
            if (Target == null)
            {
                return;
            }

            Target.SetActive(false);
        }
    }
}
