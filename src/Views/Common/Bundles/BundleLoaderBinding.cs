/*
 * Treats a bound string as the name of an asset bundle object and shows it. A GameObject becomes
 * the only child of Container, or a texture goes on Texture, and a load callback covers assets
 * that are not ready yet. Each new value restores the default texture, hides Container and drops
 * the callbacks of the previous name first. Loader is hidden once a non-null asset is applied.
 */
using System;
using Assets.Model.Base;
using Assets.Model.Common.Logging;
using Assets.Views.Base;
using Assets.Views.Common.Binding.Core.Helpers;
using Assets.Views.Common.Utils;
using Assets.Views.Common.Binding.UI.Text;
using UnityEngine;
using System.Reflection;
using Assets.Dependencies.Logging;

namespace Assets.Views.Common.Bundles
{
	public class BundleLoaderBinding : NguiTextBinding
	{
        private static readonly ILog Log = LogManager.GetLogger
            (MethodBase.GetCurrentMethod().DeclaringType);
        public GameObject Container;
        public UITexture Texture;
        public GameObject Loader;

		/// <summary>
		/// The name requested last; Unsubscribe needs it to remove callbacks still pending for that
		/// name.
		/// </summary>
		string _objectInBundleName;
        /// <summary>
        /// Captured before the base Awake runs, so it holds the texture set in the scene.
        /// </summary>
        Texture _defaultTexture;
	    public bool HorizontalAnchors;
	    public bool VerticalAnchors;
        public bool DisableObjectLoading;
        public bool DisableTextureLoading;

        protected override void OnAwake()
        {
            if (Texture != null)
                _defaultTexture = Texture.mainTexture;
            base.OnAwake();
        }

        protected override void ApplyNewValue(string newValue)
        {
            // With both kinds disabled, the value is ignored and the current content stays as it
            // is.
            if (DisableObjectLoading && DisableTextureLoading) return;

            if (Texture)
                Texture.mainTexture = _defaultTexture;

            if (Container)
                Container.SetActive(false);

            LoadPrefab(newValue);
        }

        public void LoadPrefab(string targetName)
		{
			Unsubscribe();
			_objectInBundleName = null;
            var objectPath = (string) null;
            
            if(string.IsNullOrEmpty(targetName))
                return;

            // With '#', the text after the first '#' is split by '$' and its third part is the
            // name. Text with '$' but no '#' is split directly, and a plain value is used as it
            // stands. For example, "x#a$b$c" and "a$b$c" both give "c", while "a$b" gives no name.
            if (targetName.Contains("#"))
                objectPath = targetName.Split('#')[1];
            else if (targetName.Contains("$"))
                objectPath = targetName;
            else
                _objectInBundleName = targetName;

            if(!string.IsNullOrEmpty(objectPath))
            {
                var split = objectPath.Split('$');
                if (split.Length >= 3) _objectInBundleName = split[2];
            }

            if (!string.IsNullOrEmpty(_objectInBundleName))
			{
                var canLoadObject = AppView.Bundles.CanGetBundleForGameObject(_objectInBundleName);
                var canLoadTexture = AppView.Bundles.CanGetBundleForTexture2D(_objectInBundleName);

                if (!DisableObjectLoading && canLoadObject)
				{
                    // An object returned at once is applied here; the onLoaded callback covers a
                    // later load. The object branch wins when both kinds can load.
                    var targetObj = AppView.Bundles.GetOrWaitGameObject(_objectInBundleName, onLoaded: OnLoadObject);
                    if (targetObj) OnLoadObject(targetObj);
                    return;
				}

				if (!DisableTextureLoading && canLoadTexture)
				{
					var targetObj = AppView.Bundles.GetOrWaitTexture(_objectInBundleName, onLoaded: OnLoadTexture);
					if (targetObj != null) OnLoadTexture(targetObj);
                    return;
				} 
                // Errors are not logged while ContextUpdating is set.
                if(!ContextUpdating)
				    Log.Error("Cannot load bundle for object = " + _objectInBundleName , null, gameObject);
			}
            else
            {
                if (!ContextUpdating)
                    Log.Error("Cannot load bundle for unknown object name!", null, gameObject);
			}
		}

		void Unsubscribe()
		{
			if (string.IsNullOrEmpty(_objectInBundleName)) return;
			
			AppView.Bundles.UnsubscribeLoadingGameObject(_objectInBundleName, OnLoadObject);
            AppView.Bundles.UnsubscribeLoadingTexture(_objectInBundleName, OnLoadTexture);
		}

		void OnLoadObject(GameObject obj)
		{
			if(!Container)
				return;

			// Removes earlier loaded children before the new one is added.
			foreach (Transform child in Container.transform)
			{
				if(child.gameObject != Container)
					Destroy(child.gameObject);
			}

            var created = Container.AddChildWithInit(obj);

			Container.SetActive(true);
            if (Loader != null && obj != null)
                Loader.SetActive(false);

			// Anchoring needs a UIWidget on the created child. Each enabled axis ties both edges
			// to Container with zero offset, so the widget stretches to Container on that axis.
			if(!created || (!HorizontalAnchors && !VerticalAnchors)) 
				return;

			var widget = created.GetComponent<UIWidget>();
			
			if(!widget) return;
            
			if(HorizontalAnchors)
			{
				widget.leftAnchor.target = Container.transform;
				widget.leftAnchor.absolute = 0;
				widget.rightAnchor.target = Container.transform;
				widget.rightAnchor.absolute = 0;
			}
			
			if(VerticalAnchors)
			{
				widget.topAnchor.target = Container.transform;
				widget.topAnchor.absolute = 0;
				widget.bottomAnchor.target = Container.transform;
				widget.bottomAnchor.absolute = 0;
			}
		}

		/// <summary>
		/// Clears Container's children so the texture replaces an earlier loaded object, and leaves
		/// Container in the hidden state set by ApplyNewValue.
		/// </summary>
		void OnLoadTexture(Texture texture)
		{
			if(Container)
			{
				foreach (Transform child in Container.transform)
				{
					if(child.gameObject != Container)
						Destroy(child.gameObject);
				}
			}
			
			if(Texture)
				Texture.mainTexture = texture;

            if (Loader != null && texture != null)
                Loader.SetActive(false);
		}
	}
}
