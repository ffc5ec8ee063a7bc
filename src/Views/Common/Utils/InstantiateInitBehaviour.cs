using UnityEngine;

namespace Assets.Views.Common.Utils
{
    /// <summary>
    /// A behaviour whose start work (OnStarting) runs either at Start or, for an object made by
    /// AddChildWithInit, right after the caller's init callback, whichever comes first, and once.
    /// </summary>
    public abstract class InstantiateInitBehaviour : MonoBehaviour, IInstantiateInitable
    {
        protected bool IsStarted { get; private set; }

        protected virtual void OnEnabling()
        { }

        protected virtual void OnStarting()
        { }

        protected void OnEnable()
        {
            if (!IsStarted)
                InstantiateInitController.AddToInit(this);
            OnEnabling();
        }

        protected void Start()
        {
            InstantiateInit();
        }

        public void InstantiateInit()
        {
            if (IsStarted)
                return;
            IsStarted = true;
            OnStarting();
        }
    }
}
