/*
 * Finds or creates one root object per LayerId under the scene's UIRoot on first use, and turns
 * those roots on and off. It uses a layer's ILayerStateHandler when one is present, else
 * SetActive. A layer's numeric id sets its draw depth and marks which layers count as lower for
 * ShowLower and HideLower. On scene unload the roots are forgotten, so the next call finds them
 * again. LayerEnableChanged is raised only when a layer's state actually changes.
 */
using System;
using Assets.Model.Common.Logging;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.Views.Common.Utils;
using Assets.Dependencies.Logging;

namespace Assets.ViewModel.Common.Navigation
{
	using System.Reflection;
	using UnityEngine;

	public class LayerManager
	{
		private struct LayerState { public GameObject Layer; public ILayerStateHandler Handler; }
		private static readonly ILog Log = LogManager.GetLogger (MethodBase.GetCurrentMethod().DeclaringType);
		/// <summary>
		/// Indexed by the LayerId's int value, so ids must run from zero with no gaps.
		/// </summary>
		private LayerState[] _layerRoots;

		public event Action<LayerId, bool> LayerEnableChanged;

		public LayerManager()
		{
			AppViewModel.OnSceneUnloading += OnSceneUnloading;
		}

		public void Show(LayerId layerId)
		{
			InitIfNeeded();
			ApplyStateToLayer(layerId, _layerRoots[(int)layerId], true);
		}

		public void Hide(LayerId layerId)
		{
			InitIfNeeded();
			ApplyStateToLayer(layerId, _layerRoots [(int)layerId], false);
		}

		public void ShowLower(LayerId layerId)
		{
			InitIfNeeded();

			// Lower means every id numerically below; if layerId is 2, layers 0 and 1 are
			// affected.
			var lowerCount = (int)layerId;
			for (var i = 0; i < lowerCount; i++)
				ApplyStateToLayer((LayerId)i, _layerRoots[i], true);
		}

		public void HideLower(LayerId layerId)
		{
			InitIfNeeded();

			var lowerCount = (int)layerId;
			for (var i = 0; i < lowerCount; i++)
				ApplyStateToLayer((LayerId)i, _layerRoots[i], false);
		}

		public GameObject AddObject(LayerId layerId, GameObject prefab)
		{
			InitIfNeeded();

			var layerRoot = _layerRoots[(int)layerId];
			var instance = layerRoot.Layer.AddChildWithInit(prefab);
			if (instance != null)
			{
				// A widget is anchored to the layer root and re-anchors when enabled. A bare panel
				// instead gets the layer's global depth so it draws at that layer's level.
				var w = instance.GetComponent<UIWidget>();
				if (w != null)
				{
					w.SetAnchor(layerRoot.Layer);
					w.updateAnchors = UIRect.AnchorUpdate.OnEnable;
				} else
				{
					var p = instance.GetComponent<UIPanel>();
					if (p != null)
					{
						p.HasGlobalDedth = true;
						p.GlobalDepth = ToDepth(layerId);
					}
				}
			}

			return instance;
		}

		/// <summary>
		/// The camera under the UI root that draws the layers.
		/// </summary>
		public Camera GetLayerCamera(LayerId layerId)
		{
			InitIfNeeded();
			// The layer's parent is the UIRoot, and its first child camera is returned.
			var root = _layerRoots[(int)layerId].Layer.transform.parent;
			return root == null ? null : root.GetComponentInChildren<Camera>();
		}

		/// <summary>
		/// The size of the layer's panel, which covers the screen.
		/// </summary>
		public Vector2 GetRootSize(LayerId layerId)
		{
			InitIfNeeded();
			return _layerRoots[(int)layerId].Layer.GetComponent<UIPanel>().GetViewSize();
		}

		private void OnSceneUnloading()
		{
			Reset(false);
		}

		private static int ToDepth(LayerId layerId)
		{
			// Example: id 0 gives depth 100 and id 1 gives 200, leaving gaps of 100 between
			// layers.
			return ((int)layerId + 1) * 100;
		}

		private void InitIfNeeded()
		{
			// If UIRoot is missing, the array stays null and the next call tries again.
			if (_layerRoots != null) 
				return;
			
			var mainPanel = UnityEngine.Object.FindObjectOfType<UIRoot>();
			if (mainPanel == null || mainPanel.gameObject == null)
			{
				Log.Error("Cannot init NavigationManager's layers roots: UIRoot nor found on scene.");
				return;
			}

			var count = Enum.GetValues(typeof(LayerId)).Length;
			_layerRoots = new LayerState[count];
			for (var i = 0; i < count; i++)
			{
				var layerId = (LayerId)i;
				var layerName = string.Format("Layer{0}", layerId);
				var layer = GameObject.Find(layerName);
				if (layer == null)
				{
					layer = mainPanel.gameObject.AddChild();
					layer.name = layerName;

					// The new GameObject converts to true, so listeners hear a created layer as
					// enabled.
					RaiseChanged(layerId, layer);
				}

				// Every root gets a UIPanel with a global depth taken from its id.
				var panel = layer.GetComponent<UIPanel>() ?? layer.AddComponent<UIPanel>();
				panel.HasGlobalDedth = true;
				panel.GlobalDepth = ToDepth(layerId);

				_layerRoots[i] = new LayerState
				{
					Layer = layer,
					Handler = layer.GetComponent(typeof(ILayerStateHandler)) as ILayerStateHandler
				};
			}
		}

		private void Reset(bool destroy)
		{
			if (_layerRoots == null) return;

			if (destroy)
			{
				for (var i = 0; i < _layerRoots.Length; i++)
				{
					var layerState = _layerRoots[i];
					ApplyStateToLayer((LayerId)i, layerState, false);
					if (layerState.Layer != null)
						UnityEngine.Object.Destroy(layerState.Layer);
				}
			}
			// Called with false on scene unload, so roots are only forgotten and never deactivated
			// or destroyed.
			_layerRoots = null;
		}

		private void ApplyStateToLayer(LayerId id, LayerState layer, bool state)
		{
			// The current state comes from the handler's Active when a handler exists. If nothing
			// changes, no event is raised.
			if (state == (layer.Handler != null ? layer.Handler.Active : layer.Layer.activeSelf)) return;

			if (layer.Handler != null)
				layer.Handler.ApplyLayerState(state);
			else
				layer.Layer.SetActive(state);
			RaiseChanged(id, state);
		}

		private void RaiseChanged(LayerId id, bool state)
		{
			if (LayerEnableChanged != null)
				LayerEnableChanged(id, state);
		}
	}
}
