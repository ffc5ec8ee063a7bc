using System;
using UnityEngine;

namespace Assets.Views.Base.Common
{
    /// <summary>
    /// Tells its subscribers when its object is enabled or disabled.
    /// </summary>
    public class ActivitySubscriber : MonoBehaviour
    {
        public event Action OnEnabled;
        public event Action OnDisabled;

        protected void OnEnable()
        {
            if (OnEnabled != null)
                OnEnabled();
        }

        protected void OnDisable()
        {
            if (OnDisabled != null)
                OnDisabled();
        }
    }
}
