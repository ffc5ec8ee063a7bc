/*
 * Shows an asset-bundle object or texture named by a bound text value. The object is placed under
 * Container, or the texture on Texture. ApplyNewValue puts back the original texture and hides
 * Container, then calls LoadPrefab. LoadPrefab cancels pending callbacks for the previous name,
 * extracts the new name and tries GameObject loading before texture loading. Each loader either
 * returns the asset at once or calls back later, and the same handler runs in both cases.
 * _objectInBundleName is the shared state that lets Unsubscribe cancel the previous request.
 */
using System;
using System.Reflection;
using Assets.Dependencies.Logging;
using Assets.Views.Base.Common.Bindings;
using Assets.Views.Base.Common.Misc.Managing;
using UnityEngine;

namespace Assets.Views.Base.Common.Bundles
{
	public class BundleLoaderBinding : TextBinding
	{
		public GameObject Container = null;
		public UITexture Texture = null;
		public GameObject Loader = null;
		private string _objectInBundleName = null;
		private Texture _defaultTexture = null;
        public bool HorizontalAnchors = false;
        public bool VerticalAnchors = false;
        public bool DisableObjectLoading = false;
        public bool DisableTextureLoading = false;
        public bool PixelPerfect = false;

	    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public event Action OnTextureUpdate;

		protected override void OnAwake()
		{
			// Keeps the texture set in the scene so each new value starts from it before the
			// bundle texture arrives.
			if (Texture != null)
				_defaultTexture = Texture.mainTexture;
			base.OnAwake();
		}

		protected override void ApplyNewValue(string newValue)
		{
            // With both kinds of loading off, the display is neither reset nor changed.
            if (DisableObjectLoading && DisableTextureLoading)
                return;
		    if (Texture)
				Texture.mainTexture = _defaultTexture;
		    if (Container)
				Container.SetActive(false);
			LoadPrefab(newValue);
		}

		public void LoadPrefab(string targetName)
		{
			// This must run before the name is cleared, because Unsubscribe uses the previous name
			// to drop its callbacks.
			Unsubscribe();
			_objectInBundleName = null;
            string params_str = null;
			if (string.IsNullOrEmpty(targetName)) 
				return;
            // Only the text after the first '#' is parsed, and it is then split on '$'. For
            // example, "a#p0$p1$Icon" gives "p0$p1$Icon", and its third part "Icon" becomes the
            // name. With fewer than three parts, no name is set and an error is logged.
            if (targetName.Contains("#")) {
                string[] parts = targetName.Split('#');
                params_str = parts[1];
            }
            else if (targetName.Contains("$")) {
                params_str = targetName;
            }
            else {
                _objectInBundleName = targetName;
            }

            if (!string.IsNullOrEmpty(params_str)) {
                string[] parts = params_str.Split('$');
                if (parts.Length >= 3)
                    _objectInBundleName = parts[2];
            }
			if (!string.IsNullOrEmpty(_objectInBundleName)) {
                bool canLoadGameObject = AppView.Bundles.CanGetBundleForGameObject(_objectInBundleName);
                bool canLoadTexture = AppView.Bundles.CanGetBundleForTexture2D(_objectInBundleName);

                if (!DisableObjectLoading && canLoadGameObject) {
		    	    // This registers OnLoadObject for a later load and also returns the object if
		    	    // it is already available. Returning here means a name that can load as both
		    	    // kinds never reaches the texture path.
		    	    var go = AppView.Bundles.GetOrWaitGameObject(_objectInBundleName, call: OnLoadObject);
                    if (go)
                        OnLoadObject(go);
                    return;
                } 
                if (!DisableTextureLoading && canLoadTexture) {
                    var texture = AppView.Bundles.GetOrWaitTexture(_objectInBundleName, call: OnLoadTexture);
                    if (texture)
                        OnLoadTexture(texture);
                    return;
                } 
                // Errors are not logged while the context is updating.
                if (!ContextUpdating)
                    Log.Error("Cannot load bundle for object = " + _objectInBundleName, null, gameObject);
			} else if (!ContextUpdating) {
                Log.Error("Cannot load bundle for unknown object name!", null, gameObject);
            }

		}

		private void Unsubscribe()
		{
			// No name means no callbacks were registered, so there is nothing to remove.
			if (string.IsNullOrEmpty(_objectInBundleName))
				return;
			AppView.Bundles.UnsubscribeLoadingGameObject(_objectInBundleName, OnLoadObject);
			AppView.Bundles.UnsubscribeLoadingTexture(_objectInBundleName, OnLoadTexture);
		}
        private void OnLoadObject(GameObject obj) {
            if (!Container)
                return;
            // Clears any previous bundle object so only the new one stays under Container.
            foreach (Transform child in Container.transform) {
                if (child.gameObject != Container)
                    Destroy(child.gameObject);
            }
            var bundleObject = Container.AddChildWithInit(obj);
            Container.SetActive(true);
            // Loader stays visible if the callback delivered null.
            if (Loader != null && obj != null)
                Loader.SetActive(false);
            // Anchoring is done only if requested and only if the new object has a UIWidget.
            if (!bundleObject || (!HorizontalAnchors && !VerticalAnchors))
                return;
            var widget = bundleObject.GetComponent<UIWidget>();
            if (!widget)
                return;
            if (HorizontalAnchors) {
                // Targets Container on both sides with zero absolute offset, so the widget's edges
                // follow Container's horizontally.
                widget.leftAnchor.target = Container.transform;
                widget.leftAnchor.absolute = 0;
                widget.rightAnchor.target = Container.transform;
                widget.rightAnchor.absolute = 0;
            }
            if (VerticalAnchors) {
                widget.topAnchor.target = Container.transform;
                widget.topAnchor.absolute = 0;
                widget.bottomAnchor.target = Container.transform;
                widget.bottomAnchor.absolute = 0;
            }
        }

        private void OnLoadTexture(Texture texture) {
            // Removes any earlier bundle object. Container stays hidden, as ApplyNewValue left it.
            if (Container) {
                foreach (Transform child in Container.transform) {
                    if (child.gameObject != Container)
                        Destroy(child.gameObject);
                }
            }
	    	if(Texture) {
                Texture.mainTexture = texture;
                if (PixelPerfect)
                    Texture.MakePixelPerfect();
				// Listeners hear only of textures that were actually applied, so nothing is raised
				// when Texture is unset.
				if (OnTextureUpdate != null)
					OnTextureUpdate();
			}
            if (Loader != null && texture != null)
                Loader.SetActive(false);
		}
	}
}
