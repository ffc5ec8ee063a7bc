/*
 * Shows a building as a loaded prefab instance rather than a static sprite, obtained through a
 * ModuleLoader from a remote bundle or from local resources. Set chooses the source and starts a
 * load; LoaderOnModuleLoaded, subscribed in Awake, destroys the previous instance once the new one
 * arrives and picks up its HSV control for the press highlight. When the requested bundle exists
 * but nothing is shown yet and the default name has no bundle, the local default loads first and
 * the requested bundle is loaded after it.
 */
using Assets.ViewModel.Base.Controls.MainScene.Sector.Buildings;
using Assets.Views.Base.Common.Misc;

#region

using UnityEngine;
using Assets.Views.Base.Sound;
using Assets.Views.Base.Common.Misc.Managing;
using Assets.ViewModel.Controls.MainScene.Sector.Buildings;
using Object = UnityEngine.Object;
using LoaderBase = Assets.Views.Base.Common.Misc.Managing.ModuleLoader;

#endregion

namespace Assets.Views.Stormfall.MainScene.Sector.Building
{
    public class SectorGateBuilding : SectorSlotImage
    {
        #region FIELDS

        public ModuleLoader Loader;

        public string LocalResourcesPath;

        private string _currentName;

        /// <summary>
        /// Cleared while a load is pending, so SetHsv and ResetHsv do nothing until the new
        /// instance supplies one.
        /// </summary>
        private IHsvChangeable _hsvControl;

        /// <summary>
        /// Instance shown before the current load, destroyed when the new one arrives;
        /// _deferredSpriteName holds a bundle name waiting for the local default to finish.
        /// </summary>
        private GameObject _previousInstance;
        private string _deferredSpriteName;

        #endregion FIELDS

        #region PUBLIC/PROTECTED PROPERTIES/METHODS

        /// <summary>
        /// Only stored here; unlike the base class, depth reaches no sprite.
        /// </summary>
        public override int Depth { get; set; }

        #endregion PUBLIC/PROTECTED PROPERTIES/METHODS

        #region MONO

        protected override void Awake()
        {
            base.Awake();

            if (Loader)
            {
                Loader.ModuleLoaded += LoaderOnModuleLoaded;
            }
        }

        #endregion MONO

        #region NGUI event Callbacks

        public override void Set(string spriteName, string path, SectorBuildingInfoContext.BuildingState state, string defaultSprName = "")
        {
            if (!Loader) return;

            // A repeated name starts no new load; path and state are not used.
            if (_currentName == spriteName)
            {
                return;
            }

            _currentName = spriteName;

            if (Assets.Views.AppView.Bundles.CanGetBundleForGameObject(spriteName))
            {
                // First display with no bundle for the default: load the local default now and
                // keep the requested name for LoaderOnModuleLoaded.
                if (!_previousInstance && !Loader.Instance && !Assets.Views.AppView.Bundles.CanGetBundleForGameObject(defaultSprName))
                {
                    Loader.LoadSource = LoaderBase.LoadSources.LocalResource;
                    Loader.BundleObjectName = LocalResourcesPath + defaultSprName;
                    _deferredSpriteName = spriteName;
                }
                else
                {
                    Loader.LoadSource = LoaderBase.LoadSources.RemoteBundle;
                    Loader.BundleObjectName = spriteName;
                }
            }
            else if (!string.IsNullOrEmpty(LocalResourcesPath))
            {
                Loader.LoadSource = LoaderBase.LoadSources.LocalResource;
                Loader.BundleObjectName = LocalResourcesPath + spriteName;
            }
            else
            {
                Debug.LogError("Failed to load Sector Gate object");
                return;
            }
            _hsvControl = null;
            // Remembered so LoaderOnModuleLoaded can destroy it; any running load is stopped
            // before the new one starts.
            _previousInstance = Loader.Instance;
            Loader.StopLoadOnDemand();
            Loader.LoadOnDemand(false);
        }

        private void LoaderOnModuleLoaded()
        {
            if (Loader.Instance)
            {
                if (_previousInstance)
                {
                    Object.Destroy(_previousInstance);
                    _previousInstance = null;
                }
                else if (!string.IsNullOrEmpty(_deferredSpriteName))
                {
                    _previousInstance = Loader.Instance;
                    // _currentName is cleared so Set's same-name guard does not drop the call; the
                    // one-argument Set passes an empty default name, and with _previousInstance
                    // now set it takes the remote-bundle branch.
                    _currentName = null;
                    Set(_deferredSpriteName);
                    _deferredSpriteName = null;
                    return;
                }
                _hsvControl = Loader.Instance.GetComponentInChildren<IHsvChangeable>();
            }
        }

        public override void SetHsv(Vector3 from, Vector3 to, float duration, AnimationCurve curve)
        {
            if (_hsvControl != null)
            {
                _hsvControl.SetHsv(from, to, duration, curve);
            }
        }

        public override void ResetHsv()
        {
            if (_hsvControl != null)
            {
                _hsvControl.ResetHsv();
            }
        }

        #endregion NGUI event Callbacks
    }
}
