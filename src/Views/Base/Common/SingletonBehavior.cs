using UnityEngine;

namespace Assets.Views.Base.Common.Misc
{
    /// <summary>
    /// A behaviour of which one instance lives at a time, reachable as Instance. A second one
    /// destroys itself. Unless DestroyOnLoad, the instance survives scene loads.
    /// </summary>
    public abstract class SingletonBehavior<T> : MonoBehaviour where T : SingletonBehavior<T>
    {
        public static T Instance { get; protected set; }

        protected virtual bool DestroyOnLoad
        {
            get { return false; }
        }

        protected virtual void OnStarting()
        { }

        protected virtual void OnDestroying()
        { }

        protected void Awake()
        {
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }
            Instance = (T)this;
            if (!DestroyOnLoad)
                DontDestroyOnLoad(gameObject);
        }

        protected void Start()
        {
            if (Instance == this)
                OnStarting();
        }

        protected void OnDestroy()
        {
            if (Instance != this)
                return;
            OnDestroying();
            Instance = null;
        }
    }
}
