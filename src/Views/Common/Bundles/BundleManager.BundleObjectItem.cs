/*
 * Base for one named asset listed in a bundle manifest. It holds the asset's type, its owning
 * bundle and the error callbacks waiting on it. Subclasses store the loaded object, and the static
 * factory picks the subclass from the asset type.
 */
using System;
using Assets.Model.Gameplay.Login;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Assets.Views.Common.Bundles
{
	public abstract class BundleObjectItem
	{
		public event Action<string> OnError;

		protected BundleObjectItem(BundleAssetInfo info, UnityBundleInfo bundle)
		{
			ObjectName = info.Name;
			Type = info.Type;
			Bundle = bundle;
		}

		public UnityBundleAssetTypes Type { get; private set; }
		public string ObjectName { get; private set; }
		public UnityBundleInfo Bundle { get; private set; }
		public bool IsError { get; set; }

		/// <summary>
		/// The bundle manager checks this to decide whether anyone still waits on a downloaded
		/// bundle, and so whether to extract its assets at once.
		/// </summary>
		public virtual bool HasSubscribers
		{
			get { return OnError != null; }
		}

		public abstract bool IsLoaded { get; }
		public abstract void UnloadObject();
		public abstract void SetLoadedAsset(Object obj);

		/// <summary>
		/// Callers get the error callback only when IsError was set beforehand. Subscribers and the
		/// flag are reset even when nothing is raised, so each subscription fires at most once.
		/// </summary>
		protected void RaiseOnError()
		{
			if (IsError && OnError != null)
			{
				OnError(ObjectName);
			}
			OnError = null;
			IsError = false;
		}

		public virtual void RaiseEvents()
		{
			RaiseOnError();
		}

		/// <summary>
		/// Only GameObject and Texture2D assets get an item, and Texture2D maps to the Texture
		/// generic. Any other type yields null, which callers store and must skip.
		/// </summary>
		public static BundleObjectItem CreateBundleObjectItem(UnityBundleInfo bundle, BundleAssetInfo asset)
		{
			switch (asset.Type)
			{
				case UnityBundleAssetTypes.GameObject:
					return new BundleObjectItem<GameObject>(asset, bundle);
				case UnityBundleAssetTypes.Texture2D:
					return new BundleObjectItem<Texture>(asset, bundle);
				default:
					return null;
			}
		}
	}
}
