/*
 * Wraps one asset-bundle object of type T: the loaded asset is stored through SetLoadedAsset, and
 * RaiseEvents then notifies typed OnLoaded subscribers after the base events. IsLoaded,
 * HasSubscribers and UnloadObject are all driven by LoadedObject.
 */
using UnityEngine;
using System;
using Assets.Model.Gameplay.Login;

namespace Assets.Views.Common.Bundles
{
    /// <summary>
    /// Represents a downloadable object from unity asset bundle. Uses singleton event managing
    /// </summary>
    /// <typeparam name="T">generic type of the loaded subobject</typeparam>
    public class BundleObjectItem<T> : BundleObjectItem where T: UnityEngine.Object
    {
        public event Action<T> OnLoaded;

        public T LoadedObject
        {
            get;
            set;
        }
        
        public override bool IsLoaded
        {
            get
            {
                // Unity's overloaded null check means a destroyed asset also reads as not loaded.
                return LoadedObject != null;
            }
        }

        public override bool HasSubscribers
        {
            get
            {
                return base.HasSubscribers ||
                (OnLoaded != null);
            }
        }

        public BundleObjectItem(BundleAssetInfo info, UnityBundleInfo bundle)
            : base(info, bundle)
        { }

        protected void RaiseOnLoaded()
        {
            // Subscribers are cleared even when nothing was invoked, so each handler fires at most
            // once and is dropped if the object never loaded.
            if (LoadedObject != null &&
                OnLoaded != null)
            {
                OnLoaded(LoadedObject);
            }

            OnLoaded = null;
        }

        public override void RaiseEvents()
        {
            base.RaiseEvents();
            RaiseOnLoaded();
        }

        public override void UnloadObject()
        {
            if (LoadedObject)
            {
                // Passing true permits destroying project assets; LoadedObject keeps its reference
                // but then compares equal to null.
                GameObject.DestroyImmediate(LoadedObject, true);
            }
        }

        public override void SetLoadedAsset(UnityEngine.Object obj)
        {
            // An object of another type becomes null here, leaving IsLoaded false.
            LoadedObject = obj as T;
        }
    }
}
