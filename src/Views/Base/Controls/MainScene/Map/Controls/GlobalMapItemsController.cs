/*
 * Keeps one pooled view per context of an observable set. Views are reused for replaced items,
 * taken from a cache or created for new ones, and returned to the cache when removed.
 * OnItemsChanged pairs each added context with the next removed one, so a replaced item keeps its
 * view and only has its context swapped. Cached views are queued in Activator and enabled by a
 * coroutine at ActivateItemsPerFrame per frame, with ActivationRunning set while it runs. Changes
 * arriving while inactive only set ItemsDirty, and OnEnable then rebuilds everything.
 */
using Assets.ViewModel.Controls.MainScene.Map;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls.MainScene.Map;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Assets.Views.Controls;
using Assets.Views.Controls.MainScene.Map;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.Views.NGUI.Controls.MainScene.Map;
using Assets.Views.NGUI.Controls.MainScene.Map.Controls;

namespace Assets.Views.Base.Controls.MainScene.Map.Controls
{
	public abstract class GlobalMapItemsController<TView, TContext> : GlobalMapItemsController, IGlobalMapItemsController where TView : GlobalMapItemView<TContext> where TContext : class, IContext
	{
		public event Action<TView> ActivatedView;

		private ObservableSetBase<TContext> _collection;
		
		protected readonly PostponedActivator<TView> Activator;
		
		protected readonly PostponedActivator<TContext> Creator;
		
		private readonly List<TView> _views = new List<TView>();
		
		private readonly List<TView> _cache = new List<TView>();
		
		/// <summary>
		/// Both queues call back into this controller: Creator builds views, Activator fades them
		/// in.
		/// </summary>
		public GlobalMapItemsController()
		{
			Activator = new PostponedActivator<TView>(ActivateView);
			Creator = new PostponedActivator<TContext>(CreateView);
		}

		protected void OnDestroy()
		{
			Unbind();
			_views.Clear();
			_cache.Clear();
		}

		public virtual void Bind(ObservableSetBase<TContext> collection)
		{
			_collection = collection;
			_collection.Changed += OnItemsChanged;
			// Builds views for every context already in the set.
			ForceUpdateItems();
		}

		BoolProperty IGlobalMapItemsController.IsActivationRunning
		{
			get { return ActivationRunning; }
		}

		void IGlobalMapItemsController.ForceUpdate()
		{
			ForceUpdateItems();
		}

		public virtual void Unbind()
		{
			if (_collection == null)
			{
				return;
			}
			_collection.Changed -= OnItemsChanged;
			_collection = null;
		}

		protected sealed override void ForceUpdateItems()
		{
			Clear();
			// Clear sends every view to the cache first, so the whole set is re-added, mostly from
			// cached views.
			OnItemsChanged(_collection.Contexts, null);
		}

		private void OnItemsChanged(IEnumerable<TContext> added, IEnumerable<TContext> removed)
		{
			// Coroutines cannot run while inactive, so the change is deferred and OnEnable
			// rebuilds instead.
			if (!enabled || !gameObject || !gameObject.activeSelf || !gameObject.activeInHierarchy)
			{
				ItemsDirty = true;
				return;
			}
			IEnumerator<TContext> removedCxIt = null;
			if (removed != null)
			{
				removedCxIt = removed.GetEnumerator();
			}
			if (added != null)
			{
				foreach (TContext cx in added)
				{
					TView view = null;
					// Each added context consumes one removed context, reusing that item's view in
					// place, e.g. 3 added and 1 removed means 1 reused and 2 new.
					if (removedCxIt != null && removedCxIt.MoveNext())
					{
						TContext removedCx = removedCxIt.Current;
						int index = _views.FindIndex(v => removedCx == v.Context);
						if (index >= 0)
						{
							view = _views[index];
							view.SetContext(cx);
							OnViewUpdated(view, cx);
						} else
						{
							Debug.LogWarning("Cannot remove cx, id = " + removedCx);
						}
					}
					if (view == null)
					{
						if (_cache.Count > 0)
						{
							int index = _cache.Count - 1;
							view = _cache[index];
							_cache.RemoveAt(index);
							_views.Add(view);
							view.SetContext(cx);
							OnViewUpdated(view, cx);
							// Cached views were smoothly hidden, so they are queued for a
							// staggered EnableSmooth instead of being shown at once.
							Activator.PostponeTargetActivation(view);
						} else
						{
							// Without a cached view, one is built right away rather than queued
							// through Creator.
							CreateView(cx);
						}
					}
				}
			}
			if (removedCxIt != null)
			{
				// Removed contexts left unpaired have their views moved to the cache.
				while (removedCxIt.MoveNext())
				{
					RemoveView(removedCxIt.Current);
				}
			}
			ActivateObjectsSmoothly();
		}

		protected override void ActivateObjectsSmoothly()
		{
			// Only one activation coroutine runs at a time; OnDisable resets the flag because
			// Unity stops coroutines on disable.
			if (ActivationRunning)
			{
				return;
			}
			if (Activator.Empty && Creator.Empty)
			{
				ActivationRunning.Set(false);
				return;
			}
			ActivationRunning.Set(true);
			StartCoroutine(ActivateAndCreateCouroutine());
		}

		private IEnumerator ActivateAndCreateCouroutine()
		{
			// First we construct new views
			if (!Creator.Empty)
			{
				while (!Creator.TryActivateObjects(ActivateItemsPerFrame))
				{
					yield return null;
				}
			}
			// Then we activate postponed views
			if (!Activator.Empty)
			{
				while (!Activator.TryActivateObjects(ActivateItemsPerFrame))
				{
					yield return null;
				}
			}
			ActivationRunning.Set(false);
		}

		private void CreateView(TContext cx)
		{
			GameObject obj = NGUITools.AddChild(gameObject, Template);
			var view = obj.GetComponent<TView>();
			// Initialize comes before SetContext so the view has its controller when it first
			// binds.
			view.Initialize(this);
			if (UseTemplateTransform)
			{
				obj.transform.localRotation = Template.transform.localRotation;
				obj.transform.localScale = Template.transform.localScale;
			}
			_views.Add(view);
			view.SetContext(cx);
			OnViewUpdated(view, cx);
		}

		private void RemoveView(TContext cx)
		{
			int index = _views.FindIndex(v => v.Context.Equals(cx));
			if (index < 0)
			{
				return;
			}
			var view = _views[index];
			_views.RemoveAt(index);

			// Also drops the view from the pending activation queue so it is not re-enabled after
			// removal.
			DeactivateView(view);
			_cache.Add(view);
		}

		private void ActivateView(TView view)
		{
			view.EnableSmooth();
			if (ActivatedView != null)
			{
				ActivatedView(view);
			}
		}

		private void DeactivateView(TView view)
		{
			Activator.RemoveTarget(view);
			view.DisableSmooth();
		}

		protected virtual void OnViewUpdated(TView created, TContext cx)
		{
		}

		private void Clear()
		{
			foreach (var view in _views)
			{
				// A null context unbinds the view before it goes to the cache.
				view.SetContext(null);
				DeactivateView(view);
				_cache.Add(view);
			}
			Activator.Clear();
			Creator.Clear();
			_views.Clear();
		}

		protected override void ReactivateShowing()
		{
			// Every view is hidden and queued again, so re-enabling the controller fades items
			// back in a few per frame.
			Activator.Clear();
			foreach (var view in _views)
			{
				DeactivateView(view);
				Activator.PostponeTargetActivation(view);
			}
		}

		public TView FindView(Predicate<TContext> predicate)
		{
			return _views.Find(v => predicate(v.Context));
		}

		[ContextMenu("Clear Cache")]
		public void ClearCache()
		{
			foreach (var item in _cache)
			{
				Destroy(item);
			}
			_cache.Clear();
		}
	}

	public abstract class GlobalMapItemsController : MonoBehaviour
	{
		public GameObject Template;

		[SerializeField]
		protected GlobalMapScrollViewController ScrollView;
		public TweenPosition Tween;

		[SerializeField]
		protected CameraZoom CurrentCamera;

		public float ItemShowDuration = 1f;

		public int ActivateItemsPerFrame = 3;

		public bool UseTemplateTransform = true;

		[NonSerialized]
		public readonly BoolProperty ActivationRunning = new BoolProperty();

		protected bool ItemsDirty;

		public virtual GlobalMapScrollViewController CurrentScrollView
		{
			get
			{
				return ScrollView;
			}
		}

		public virtual CameraZoom CurrentCameraZoom
		{
			get
			{
				return CurrentCamera;
			}
		}

		/// <summary>
		/// Converts the map cell to a scroll view position using the standard cell size and tweens
		/// there; callback is passed through to the tweener.
		/// </summary>
		public void MoveScrollViewToPos(MapPosStruct pos, Vector3 offset, Action callback = null)
		{
			var scrollViewLocalPosition = GlobalMapScrollViewController.MapPosToScrollViewPosition(pos, GlobalMapUtils.CellSize);
			CurrentScrollView.View.MoveSmoothByTweener(scrollViewLocalPosition, offset, null, callback);
		}

		protected abstract void ReactivateShowing();

		protected virtual void OnDisable()
		{
			// Coroutines stop when disabled, so without this reset the flag would stay true and
			// block later activations.
			ActivationRunning.Set(false);
		}

		protected virtual void OnEnable()
		{
			// Items changed while inactive need a full rebuild; otherwise the existing views only
			// replay their staggered show.
			if (ItemsDirty)
			{
				ForceUpdateItems();
			} else
			{
				ReactivateShowing();
				ActivateObjectsSmoothly();
			}
			ItemsDirty = false;
		}

		protected abstract void ActivateObjectsSmoothly();
		protected abstract void ForceUpdateItems();
	}
}
