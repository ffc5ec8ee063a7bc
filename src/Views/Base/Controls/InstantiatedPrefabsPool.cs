/*
 * Keeps deactivated GameObjects in one stack per key so they can be reused instead of instantiated
 * again. A single call to GetFreeObject first returns the caller's used item to the stack of that
 * item's own key, disabling its bindings, hiding it and reparenting it. It then pops the most
 * recently stored item for the requested key, or returns null if none is stored. A popped item
 * still has its bindings disabled and is inactive; EnableBindings turns the bindings back on and
 * refreshes their contexts.
 */
using System.Collections.Generic;
using Assets.Views.Common.Binding.Core;
using UnityEngine;

namespace Assets.Views.Base.Controls
{
	public class InstantiatedPrefabsPool : MonoBehaviour
	{
		public GameObject PrefabsHolder;

		private readonly Dictionary<string, List<CachedItem>> _prefabs = new Dictionary<string, List<CachedItem>>();

		protected void Start()
		{
			if (!PrefabsHolder)
				Debug.LogWarning("InstantiatedPrefabsPool. PrefabsHolder not found, current transform will use instead.");
		}
		public CachedItem GetFreeObject(string key, CachedItem used)
		{
			// A used item without a key is dropped instead of being stored.
			if (used != null && !string.IsNullOrEmpty(used.Key))
			{
				var freeKey = used.Key;
				List<CachedItem> items;
				if (!_prefabs.TryGetValue(freeKey, out items))
				{
					items = new List<CachedItem>();
					_prefabs[freeKey] = items;
				}

				var freeObject = used.Object;
				// A used item whose object is gone gets an empty list for its key but is not added
				// to it.
				if (freeObject != null)
				{
					used.DisableBindings();
					freeObject.SetActive(false);
					// Stored objects go under PrefabsHolder, or under this pool's own transform
					// when no holder is set.
					freeObject.transform.parent = PrefabsHolder != null ? PrefabsHolder.transform : transform;
					items.Add(used);
				}
			}
			
			List<CachedItem> cachedItems;
			// Because the used item is stored first, passing the same key for both returns the
			// very item just released.
			if (!_prefabs.TryGetValue(key, out cachedItems) || cachedItems == null || cachedItems.Count == 0)
				return null;

			// Taking items from the end makes each list a LIFO stack and avoids shifting elements.
			var last = cachedItems.Count - 1;
			var result = cachedItems[last];
			cachedItems.RemoveAt(last);
			return result;
		}

		public class CachedItem
		{
			public string Key;
			public GameObject Object;
			public NguiBaseBinding[] Bindings;
			public void EnableBindings()
			{
				if (Object == null)
					return;

				// Components are looked up once and cached in Bindings, so bindings added to the
				// object later are not picked up.
				var bindings = Bindings ?? (Bindings = Object.GetComponents<NguiBaseBinding>());
				for (int i = 0; i < bindings.Length; i++)
				{
					bindings[i].enabled = true;
					bindings[i].UpdateContext();
				}
			}

			public void DisableBindings()
			{
				if (!Object)
					return;

				var bindings = Bindings ?? (Bindings = Object.GetComponents<NguiBaseBinding>());
				for (int i = 0; i < bindings.Length; i++)
				{
					bindings[i].enabled = false;
					bindings[i].ClearBinding();
				}
			}
		}
	}
}
