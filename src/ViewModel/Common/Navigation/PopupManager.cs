/*
 * Opens and closes the popups of one layer, keeping one instance per PopupType built from a
 * Resources prefab. While a modal popup is open, further opens wait in _modalQueue, with priority
 * ones at the front. Closing a modal replays that queue in order. Each popup receives
 * CloseCallback to ask for its own closing. A scene unload closes everything and switches to modal
 * mode, so opens made during the switch are queued until OnSceneLoaded replays them. With
 * DisableCache, popups are destroyed once closed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.ViewModel.Base;
using Assets.ViewModel;

namespace Assets.ViewModel.Common.Navigation
{
	using UnityEngine;

	public class PopupManager
	{
		private enum PopupCloseMode
		{
			All,
			Opened,
			Closed
		}
		private class PopupState
		{ 
			public IPopup Popup; 
			public GameObject Instance; 
		}
		
		private const string PrefabPath = "Prefabs/Popups/";
		public static bool DisableCache = true;

		/// <summary>
		/// Set by every OpenSync, even one that is only queued, and cleared by any CloseSync
		/// whatever its type.
		/// </summary>
		public PopupType? OpenedPopupType { get; private set; }

		/// <summary>
		/// Raised after a popup of this layer opens or closes.
		/// </summary>
		public event Action<Base.Common.Navigation.IPopupState> PopupChanged;

		private bool _modalMode;

		private readonly Dictionary<PopupType, PopupState> _popups = new Dictionary<PopupType, PopupState>();
		private readonly Dictionary<PopupType, GameObject> _prefabs = new Dictionary<PopupType, GameObject>();
		private readonly List<KeyValuePair<PopupType, object>> _modalQueue = new List<KeyValuePair<PopupType, object>>();
		private readonly LayerId _targetLayer;
		private List<PopupType> _typesCache;

		public PopupManager(LayerId targetLayer)
		{
			_targetLayer = targetLayer;
			OpenedPopupType = null;
			AppViewModel.OnSceneUnloading += OnSceneUnloading;
			AppViewModel.OnMemoryWarning += OnMemoryWarning;
			AppViewModel.OnSceneLoaded += OnSceneLoaded;
		}

		public void Open(PopupType type, object state = null, bool priority = false)
		{
			if (priority)
				AppViewModel.CallOnNextFrame(() => OpenSync(type, state, true), "Popups.Open");
			else
				AppViewModel.CallOnNextFrame(OpenSync, type, state, "Popups.Open");
		}

		public void Close(PopupType type)
		{
			AppViewModel.CallOnNextFrame(CloseSync, type, "Popups.Close");
		}

		public void TryCancel(PopupType type)
		{
			AppViewModel.CallOnNextFrame(TryCancelSync, type, "Popups.TryCancel");
		}

		public void OpenSync(PopupType type, object state = null)
		{
			OpenSync(type, state, false);
		}

		/// <summary>
		/// Behind an open modal popup the open waits in the queue; a priority one goes first.
		/// </summary>
		public void OpenSync(PopupType type, object state, bool priority)
		{
			// Nothing opens now; the entry waits for PurgeModalQueue.
			OpenedPopupType = type;

			if (_modalMode)
			{
				var queued = new KeyValuePair<PopupType, object>(type, state);
				if (priority)
					_modalQueue.Insert(0, queued);
				else
					_modalQueue.Add(queued);
				return;
			}

			PopupState pState;
			if (!_popups.TryGetValue(type, out pState))
			{
				pState = Create(type);
				_popups[type] = pState;
			}
			
			if (pState.Popup.IsModal)
			{
				// Modal mode is set before Open, so any popup opened from inside this popup's Open
				// is queued.
				_modalMode = true;
			}

			pState.Popup.Open(state, CloseCallback);
			if (PopupChanged != null)
				PopupChanged(pState.Popup);
		}

		public void CloseSync(PopupType type)
		{
			var modalClosed = false;
			PopupState pState;
			var popupExist = _popups.TryGetValue(type, out pState);
			if (popupExist)
			{
				pState.Popup.Close();
				// Only a modal close releases the queue; closing a modeless popup leaves queued
				// opens waiting.
				if (pState.Popup.IsModal)
				{
					modalClosed = true;
				}
			}

			OpenedPopupType = null;
			if (_modalMode && modalClosed)
			{
				PurgeModalQueue();
			}
			// This destroys and drops every closed popup of the layer, not just this one.
			if (DisableCache)
				DestroyClosedPopups ();
			// pState still holds the popup after its dictionary entry is removed, so listeners
			// still get it.
			if (popupExist && PopupChanged != null)
				PopupChanged(pState.Popup);
		}
		
		public void TryCancelSync (PopupType type)
		{
			PopupState pState;
			if (_popups.TryGetValue(type, out pState))
				pState.Popup.TryCancel();
		}

		private void CloseCallback(PopupType type, bool sync)
		{
			// When sync is true the popup closes at once; otherwise the close runs next frame.
			if (sync)
				CloseSync(type);
			else
				Close(type);
		}

		private void PurgeModalQueue()
		{
			// Modal mode is cleared first so the replayed opens go through. A replayed modal sets
			// it again, and the entries after it are queued anew. Example: queue [M1, P] with M1
			// modal opens M1 and puts P back in the queue.
			_modalMode = false;

			// The queue is copied because OpenSync may add to _modalQueue during the loop.
			var queue = new List<KeyValuePair<PopupType, object>>(_modalQueue);
			_modalQueue.Clear();

			foreach (var formState in queue)
			{
				OpenSync(formState.Key, formState.Value);
			}
		}

		private PopupState Create(PopupType type)
		{
			var prefab = LoadPrefab(type);
			var instance = AppViewModel.Layers.AddObject(_targetLayer, prefab);
			if (instance == null)
			{
				throw new InvalidOperationException ("Cannot instantiate Popup " + type);
			}

			var component = instance.GetComponent(typeof(IPopup));
			if (component == null)
			{
				throw new InvalidOperationException ("Cannot find IPopup component for " + type);
			}

			return new PopupState
			{
				Instance = instance,
				Popup = (IPopup)(object)component
			};
		}

		private GameObject LoadPrefab(PopupType type)
		{
			GameObject prefab;
			if (_prefabs.TryGetValue(type, out prefab)) return prefab;

			var path = BuildPrefabPath(type);
			prefab = Resources.Load<GameObject>(path);
			if (prefab == null)
			{
				throw new InvalidOperationException(string.Format("Cannot load {0} prefab: {1}", type, path));
			}

			_prefabs[type] = prefab;
			return prefab;
		}

		private static string BuildPrefabPath(PopupType type)
		{
			// Other names stand for some values (aliases), and ToString may give any of them: the
			// prefab is named after the first one declared.
			var name = System.Linq.Enumerable.First(typeof(PopupType).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static),
				f => (PopupType)f.GetValue(null) == type).Name;
			return PrefabPath + name.Replace("_", "/");
		}
		
		public void CloseAllPopups()
		{
			ClosePopups(PopupCloseMode.All);
		}

		private void ClosePopups(PopupCloseMode mode)
		{
			foreach (var kvp in _popups.Values)
			{
				// All closes every popup, Opened only open ones, and Closed only closed ones. Each
				// match is also destroyed.
				var close = mode == PopupCloseMode.All
					|| mode == PopupCloseMode.Opened && kvp.Popup.IsOpened
					|| mode == PopupCloseMode.Closed && !kvp.Popup.IsOpened;
				if (!close) continue;

				kvp.Popup.Close();
				DestroyPopup(kvp);
			}

			DestroyClosedPopups();
			// Modal mode is recomputed from what is still open. If no modal remains, queued opens
			// are discarded.
			_modalMode = _popups.Values.Any(p => p.Popup.IsOpened && p.Popup.IsModal);
			if (!_modalMode)
				_modalQueue.Clear();
		}

		private void DestroyClosedPopups()
		{
			if (_typesCache == null)
				_typesCache = new List<PopupType>();
			else
				_typesCache.Clear();

			foreach (var pState in _popups.Values)
			{
				if (pState.Popup.IsOpened) continue;

				DestroyPopup(pState);
				// Types are gathered first because the dictionary cannot be changed while it is
				// enumerated.
				_typesCache.Add(pState.Popup.Type);
			}

			foreach (var type in _typesCache)
			{
				_popups.Remove(type);
			}
			_typesCache.Clear();
		}

		private void DestroyPopup(PopupState pState)
		{
			var instance = pState.Instance;
			if (!instance) return;

			UnityEngine.Object
				.Destroy(instance);
		}

		private void OnSceneUnloading()
		{
			ClosePopups(PopupCloseMode.All);
			// This comes after ClosePopups has emptied the queue, so opens made during the scene
			// switch start a new queue. OnSceneLoaded then replays them.
			_modalMode = true;
		}

		private void OnSceneLoaded()
		{
			PurgeModalQueue();
		}
		
		private void OnMemoryWarning()
		{
			// Only closed popups are destroyed; open ones stay.
			ClosePopups(PopupCloseMode.Closed);
		}
	}
}
