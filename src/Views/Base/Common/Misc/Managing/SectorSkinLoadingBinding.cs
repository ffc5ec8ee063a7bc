/*
 * Shows a skin object chosen by a bound text value. It reuses free objects from an
 * InstantiatedPrefabsPool found among the parents, and loads through the ModuleLoader only when
 * the pool returns no object for the key. The shown object is held in _currentItem, placed at the
 * local origin and has its bindings enabled; its HsvController, if any, becomes PressHsv's target.
 * Stub is made visible while loading and hidden once an object is shown.
 */
using Assets.Views.Common.Binding.Core;
using Assets.Views.Common.Binding.UI.Text;
using Assets.Views.Base.Controls;
using UnityEngine;
using Assets.Views.NGUI.Controls;

namespace Assets.Views.Base.Common.Misc.Managing
{
	public class SectorSkinLoadingBinding : NguiTextBinding
	{
		public ButtonPressHsv PressHsv;
		public ModuleLoader Loader;
		public UIWidget Stub;

		public bool AllowLoadLocalResources;
		public string ResourcesPath;

		private InstantiatedPrefabsPool _pool;
		private InstantiatedPrefabsPool.CachedItem _currentItem;

		protected override void OnAwake()
		{
			if (Loader == null)
			{
				Loader = GetComponent<ModuleLoader>();
			}
			if (Loader != null && Loader.LoadType != ModuleLoader.LoadTypes.OnDemand)
			{
				Debug.LogWarning("ModuleLoaderBinding can't use current ModuleLoader! LoadType must be OnDemand!");
			}
		}

		protected override void Bind()
		{
			// The pool is found once and cached. Without a pool or a loader, Bind returns before
			// base.Bind and before subscribing.
			if (_pool == null)
			{
				_pool = gameObject.GetComponentInParent<InstantiatedPrefabsPool>();
			}
			if (_pool == null)
			{
				Debug.LogWarning("ModuleLoaderBinding. Prefabs pool not found!");
				return;
			}
			if (Loader == null)
			{
				Debug.LogWarning("ModuleLoaderBinding. Module loader script not found!");
				return;
			}
			Loader.ModuleLoaded += ModuleLoaded;
			base.Bind();
		}

		protected override void Unbind()
		{
			base.Unbind();
			Loader.ModuleLoaded -= ModuleLoaded;
		}

		private void ModuleLoaded()
		{
			// With no pending item, only the stub is hidden.
			if (_currentItem != null)
			{
				_currentItem.Object = Loader.Instance;
				_currentItem.Object.transform.localPosition = Vector3.zero;
				_currentItem.EnableBindings();
				AddHsvHandler();
			}
			if (Stub)
			{
				Stub.alpha = 0f;
			}
		}

		protected override bool ApplyFormatForEmptyStrings
		{
			get { return false; }
		}

		protected override void ApplyNewValue(string newValue)
		{
			if (string.IsNullOrEmpty(newValue))
			{
				return;
			}
			// Cancels a bundle wait for the previous value, so its callback no longer arrives.
			Loader.StopLoadOnDemand();
			
			var needLoadFromBundle = AppView.Bundles.CanGetBundleForGameObject(newValue);

			var objectPath = AllowLoadLocalResources && !needLoadFromBundle ? ResourcesPath + newValue : newValue;

			// The current item is passed to the pool along with the new key. If the returned item
			// holds a live object, that object is reused directly.
			_currentItem = _pool.GetFreeObject(objectPath, _currentItem);
			if (_currentItem != null && _currentItem.Object)
			{
				if (Stub)
				{
					Stub.alpha = 0f;
				}
				var gameObject = _currentItem.Object;
				// A pooled object is reparented under this binding, centered and reactivated.
				gameObject.transform.parent = transform;
				gameObject.transform.localPosition = Vector3.zero;
				gameObject.SetActive(true);
				_currentItem.EnableBindings();
				AddHsvHandler();
			}
			else
			{
				if (Stub)
				{
					Stub.alpha = 1f;
				}
				if (needLoadFromBundle)
				{
					Loader.LoadSource = ModuleLoader.LoadSources.RemoteBundle;
				}
				else if (AllowLoadLocalResources)
				{
					Loader.LoadSource = ModuleLoader.LoadSources.LocalResource;
				}
				else
				{
					if (!ContextUpdating)
					{
						Debug.LogError("Couldn't load object " + objectPath);
					}
					return;
				}

				// The new item holds only the key. ModuleLoaded fills in its object once the
				// loader finishes.
				_currentItem = new InstantiatedPrefabsPool.CachedItem {Key = objectPath};
				Loader.BundleObjectName = objectPath;
				// false makes the loader forget the previous instance instead of destroying it.
				Loader.LoadOnDemand(false);
			}
		}

		private void AddHsvHandler()
		{
			// Leaves PressHsv's target unchanged when PressHsv is missing or the object has no
			// HsvController.
			if (!PressHsv)
			{
				return;
			}
			var hsvController = _currentItem.Object.GetComponent<HsvController>();
			if (!hsvController)
			{
				return;
			}
			PressHsv.Target = hsvController;
		}
	}
}
