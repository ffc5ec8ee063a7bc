/*
 * Keeps a scene-wide list of prefabs and, at Awake, can pre-instantiate an inactive copy of each
 * flagged prefab under this holder. Callers look items up by path: the path's hash code is matched
 * against each item's Id. GetInstance hands out the one pre-made copy at most once, until
 * DerstoyInstance deactivates it and marks it free again. GetInstanceOrPrefab falls back to the
 * prefab asset itself. Activation goes through an IGentlyDisabler on the object when there is one,
 * otherwise through SetActive.
 */
using Assets.Model.Common.Logging;
using Assets.Dependencies.Logging;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.Views.Base.Controls.MainScene.Navigation;
using UnityEngine;

namespace Assets.Views.Base.Common.Misc.Managing
{
	public class CachePrefabHolder : MonoBehaviour
	{
		[System.Serializable]
		public class PrefabItem
		{
			/// <summary>
			/// Compared against path.GetHashCode() in FindItem.
			/// </summary>
			[HideInInspector]
			public int Id;
			public GameObject Prefab;
			public bool NeedPreInstantiate;

			[System.NonSerialized] 
			[HideInInspector]
			public GameObject PreInstantiatedPrefab;

			/// <summary>
			/// Set by GetInstance while the copy is handed out and cleared by DerstoyInstance.
			/// </summary>
			public bool PreInstantiatedUsedNow;
		}
		
		private static CachePrefabHolder _instance;
		private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);
		
		public PrefabItem[] Prefabs;

		public static CachePrefabHolder Instance
		{
			get { return _instance; }
		}

		protected void Awake()
		{
			// A second holder logs an error but still replaces the first one as Instance.
			if (_instance != null)
			{
				Log.Error("Double instance!");
			}
			_instance = this;
			PreInstantiating();
		}
		
		protected void OnDestroy()
		{
			// Clears the static only if it still points here, so destroying an older duplicate
			// leaves the newer holder reachable.
			if (_instance == this)
			{
				_instance = null;
			}
		}

		private void PreInstantiating()
		{
			foreach (var item in Prefabs)
			{
				if ((bool) item.Prefab && item.NeedPreInstantiate)
				{
					var state = item.Prefab.activeSelf;
					// The prefab is deactivated before Instantiate so the copy starts inactive,
					// and the prefab's original activeSelf is restored afterwards.
					item.Prefab.SetActive(false);
					item.PreInstantiatedPrefab = Instantiate(item.Prefab);
					if ((bool) item.PreInstantiatedPrefab)
					{
						item.PreInstantiatedPrefab.SetActive(false);
						item.PreInstantiatedPrefab.transform.parent = transform;
					}
					item.Prefab.SetActive(state);
				}
			}
		}
		
		private PrefabItem FindItem(string path)
		{
			// Linear search in which the first matching Id wins, so duplicate Ids hide later
			// items.
			var id = path.GetHashCode();
			foreach (var item in Prefabs)
			{
				if (item.Id == id)
				{
					return item;
				}
			}
			return null;
		}

		public GameObject GetPrefab(string path)
		{
			var item = FindItem(path);
			return item != null ? item.Prefab : null;
		}

		public GameObject GetInstance(string path)
		{
			var item = FindItem(path);
			// Returns null for unknown paths and for a copy that is already handed out.
			if (item == null || item.PreInstantiatedUsedNow)
			{
				return null;
			}
			item.PreInstantiatedUsedNow = true;
			return item.PreInstantiatedPrefab;
		}
		
		public GameObject GetInstanceOrPrefab(string path)
		{
			var item = FindItem(path);
			if (item == null)
			{
				return null;
			}
			// Unity's bool test treats a destroyed copy as missing, so it falls back to the
			// prefab. This call does not set the in-use flag.
			return item.PreInstantiatedPrefab && !item.PreInstantiatedUsedNow ? item.PreInstantiatedPrefab : item.Prefab;
		}

		public bool IsHaveInstance(GameObject obj)
		{
			PrefabItem item;
			return IsHaveInstance(obj, out item);
		}

		public bool IsHaveInstance(GameObject obj, out PrefabItem item)
		{
			item = null;
			if (!obj)
			{
				return false;
			}
			foreach (var i in Prefabs)
			{
				if (i.PreInstantiatedPrefab == obj)
				{
					item = i;
					return true;
				}
			}
			return false;
		}

		public void ActivateInstance(GameObject obj)
		{
			var disabler = obj.GetComponent(typeof (IGentlyDisabler)) as IGentlyDisabler;
			if (disabler != null)
			{
				disabler.EnableGently();
				// After a gentle enable, an inactive object is also activated.
				if (!obj.activeSelf)
				{
					obj.SetActive(true);
				}
				return;
			}
			obj.SetActive(true);
		}

		public void DiactivateInstance(GameObject obj)
		{
			var disabler = obj.GetComponent(typeof (IGentlyDisabler)) as IGentlyDisabler;
			if (disabler != null)
			{
				disabler.DisableGently();
				return;
			}
			obj.SetActive(false);
		}

		public bool DerstoyInstance(GameObject obj)
		{
			PrefabItem item;
			var res = IsHaveInstance(obj, out item);
			if (!res)
			{
				return false;
			}
			// The copy is kept for reuse rather than destroyed: it is deactivated and marked free
			// for the next GetInstance.
			DiactivateInstance(obj);
			item.PreInstantiatedUsedNow = false;
			return true;
		}
	}
}
