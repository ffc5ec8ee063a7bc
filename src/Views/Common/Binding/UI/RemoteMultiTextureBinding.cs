/*
 * Shows a texture on this object's UITexture from a RemoteTextureItem value, loading it through
 * AppView.Bundles when the item has no local texture. SetNewValue stores the item and either
 * applies its LocalTexture at once or calls CheckInBundles. CheckInBundles first asks the bundles
 * for an already loaded texture and otherwise requests it, with OnTextureDownloaded as the
 * callback. OnLoaded then sets the texture and, if Size is non-zero, the widget size.
 */
using System;
using Assets.Model.Common.Logging;
using Assets.Views.Common.Binding.Core;
using UnityEngine;
using Assets.Views.NGUI.Extensions.Bindings.UI;
using Assets.Dependencies.Logging;

namespace Assets.Views.Common.Binding.UI
{
    public class RemoteMultiTextureBinding : MultiValueBinding<RemoteMultiTextureBinding.RemoteTextureItem>
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private UITexture _target;
        private RemoteTextureItem _currentValue;
        /// <summary>
        /// True only from a GetOrWaitTexture request until the texture is found or OnLoaded runs.
        /// </summary>
        private bool _downloading;

        protected override void OnAwake()
        {
            _target = GetComponent<UITexture>();
            base.OnAwake();
        }

        protected override void SetNewValue(RemoteTextureItem value)
        {
            if (value == null)
            {
                return;
            }

            _currentValue = value;
            
            // The bool test on a Unity object is false for a null or destroyed texture, so those
            // go to the bundle lookup.
            if (value.LocalTexture)
            {
                OnLoaded();
                return;
            }

            CheckInBundles();
        }

        protected override void OnEnabled()
        {
            if (_downloading)
            {
                CheckInBundles();
            }
        }

        protected void OnDisable()
        {
            if(_downloading)
            {
                // Drops the pending callback while disabled. _downloading stays true, so OnEnabled
                // runs CheckInBundles again.
                AppView.Bundles.UnsubscribeLoadingTexture(_currentValue.BundleObjectName, OnTextureDownloaded);
            }

        }

        private void CheckInBundles()
        {
            if (CheckIfLoadedFromBundle()) return;

            var objName = _currentValue.BundleObjectName;
            if (string.IsNullOrEmpty(objName))
            {
                Log.Error("RemoteMultiTextureBinding cannot load remote texture, names are empty!", null, gameObject);
                return;
            }
            
            // If the bundles cannot provide the texture, an error is logged and _downloading stays
            // false, so re-enabling does not retry.
            if (AppView.Bundles.CanGetBundleForTexture2D(objName))
            {
                _downloading = true;

                var texture = AppView.Bundles.GetOrWaitTexture(objName, true, OnTextureDownloaded);
                if (texture == null)
                {
                    Log.InfoFormat("RemoteMultiTextureBinding starting loading bundle for object '{0}'", objName);
                }
                else
                {
                    Log.Warn("RemoteMultiTextureBinding Texture2D was loaded already but has tried to be downloaded");
                }
            }
            else
            {
                Log.ErrorFormat("RemoteMultiTextureBinding Couldn't get '{0}' Texture2D from bundle", objName);
            }
        }

        private bool CheckIfLoadedFromBundle()
        {
            _downloading = false;

            var texture = AppView.Bundles.GetTexture(_currentValue.BundleObjectName);
            if (texture == null)
            {
                return false;
            }
            
            // A texture that is not a Texture2D becomes null here. The item itself is updated, so
            // a later SetNewValue with the same item object takes the LocalTexture path.
            _currentValue.LocalTexture = texture as Texture2D;
            OnLoaded();
            return true;
        }

        private void OnTextureDownloaded(Texture tex)
        {
            // The texture argument is not used. The current item's name is looked up again, so the
            // result follows whichever item is current when the callback arrives.
            _downloading = false;

            if (_currentValue == null)
            {
                return;
            }

            CheckIfLoadedFromBundle();
        }

        private void OnLoaded()
        {
            _downloading = false;

            if (_currentValue == null || _target == null)
            {
                return;
            }

            _target.mainTexture = _currentValue.LocalTexture;
            int width = (int) _currentValue.Size.x;
            int heigth = (int)_currentValue.Size.y;
            // Size (0, 0) keeps the widget's current dimensions. Otherwise both values are
            // truncated, so (128.7, 64) gives 128 by 64.
            if (width == 0 && heigth == 0)
                return;
            _target.SetDimensions(width, heigth);
        }

        [Serializable]
        public class RemoteTextureItem
        {
            public Texture2D LocalTexture;
            public string BundleObjectName;
            public Vector2 Size;
        }
    }
}
