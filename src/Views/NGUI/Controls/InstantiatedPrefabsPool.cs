/*
 * Pools inactive prefab instances by string key. GetFreeObject does two things in one call. First
 * it parks the previously used item: it disables its bindings, deactivates it and reparents it
 * under PrefabsHolder or this object. Then it pops the most recently parked item for the requested
 * key. Because release happens before the lookup, asking for the same key as the released item
 * returns that item straight back.
 */
namespace Assets.Views.NGUI.Controls
{
	#region Usings

	using System.Collections.Generic;

	using BaseBinding = Assets.Views.Common.Binding.Core.NguiBaseBinding;

	using UnityEngine;

	#endregion

	public class InstantiatedPrefabsPool : MonoBehaviour
	{
		#region Constants and Fields

		public GameObject PrefabsHolder;

		private readonly Dictionary<string, List<CachedItem>> _prefabs = new Dictionary<string, List<CachedItem>>();

		#endregion

		#region Public Methods

		/// <summary>
		/// A missing holder only warns; parked objects are then parented to this transform.
		/// </summary>
		protected void Start()
		{
			if (!this.PrefabsHolder)
            {
                Debug.LogWarning("InstantiatedPrefabsPool. PrefabsHolder not found, current transform will use instead.");
            }
		}

		/// <summary>
		/// Возвращает свободный объект и помечает указанный как свободный
		/// </summary>
		/// <remarks>При ошибках возвращается null</remarks>
		public CachedItem GetFreeObject(string key, CachedItem used)
		{
			// Освобождаем ранее используемый объект, если таковой был
			if (used != null && !string.IsNullOrEmpty(used.Key))
            {
                string type = used.Key;
                List<CachedItem> items;
                if (!this._prefabs.TryGetValue(type, out items))
                {
                    items = new List<CachedItem>();
                    this._prefabs[type] = items;
                }

                GameObject prefab = used.Object;
                if (prefab != null)
                {
                    used.DisableBindings();
                    prefab.SetActive(false);
                    prefab.transform.parent = this.PrefabsHolder != null ? this.PrefabsHolder.transform : this.transform;
                    items.Add(used);
                }
            }

			List<CachedItem> result;
			// With no entry or an empty list the caller gets nothing to reuse.
			if (!this._prefabs.TryGetValue(key, out result) || result == null || result.Count == 0)
			{
				return null;
			}

			// Taking from the end makes reuse last-in, first-out; the item comes back still
			// inactive with its bindings disabled.
			var lastIndex = result.Count - 1;
			var cachedItem = result[lastIndex];
			result.RemoveAt(lastIndex);
			return cachedItem;
		}

		#endregion

		/// <summary>
		/// Pairs a pooled object with its key and a lazily filled array of its bindings; Enable and
		/// Disable share that cache, so bindings added to the object afterwards are not picked up.
		/// </summary>
		public class CachedItem
		{
			#region Constants and Fields

			public string Key;

			public GameObject Object;

			public BaseBinding[] Bindings;

			#endregion

			#region Public Methods

			public void EnableBindings()
			{
				if (this.Object == null)
				{
					return;
				}

				var bindings = this.Bindings ?? (this.Bindings = this.Object.GetComponents<BaseBinding>());
				for (var i = 0; i < bindings.Length; i++)
				{
					bindings[i].enabled = true;
					bindings[i].UpdateContext();
				}
			}

			public void DisableBindings()
			{
				if (!this.Object)
				{
					return;
				}

				var bindings = this.Bindings ?? (this.Bindings = this.Object.GetComponents<BaseBinding>());
				for (var i = 0; i < bindings.Length; i++)
				{
					bindings[i].enabled = false;
					bindings[i].ResetContext();
				}
			}

			#endregion
		}
	}
}
