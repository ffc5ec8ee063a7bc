/*
 * Keeps one view per context of a bound observable set, recycling views instead of always creating
 * them. On each change, an added context first takes over the view of a removed context paired
 * with it, then a cached view, and only then a new clone of Template. Removed contexts left
 * without a partner send their views to the cache. Views reused from the cache are queued on
 * Activator and enabled across frames by a coroutine. Bind must be called before any changes are
 * shown, and Unbind or OnDestroy detaches the handler.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.ViewModel.Common.Contextes.Core;
using UnityEngine;
using Assets.Views.Base.Controls.MainScene.Map.Controls;

namespace Assets.Views.Controls.MainScene.Map.Controls
{
    public abstract class GlobalMapItemsController<TView, TContext> : GlobalMapItemsController
        where TView : GlobalMapItemView<TContext> 
        where TContext : class, IContext
    {
        /// <summary>
        /// Set whose Changed event feeds OnItemsChanged; null while unbound, which is how Unbind
        /// tells there is nothing to detach.
        /// </summary>
        private ObservableSetBase<TContext> _collection;
        /// <summary>
        /// Both queues are drained by ActivateAndCreateCouroutine one object per attempt: Activator
        /// calls ActivateView on views, Creator calls CreateView on contexts.
        /// </summary>
        protected readonly PostponedActivator<TView> Activator;
        protected readonly PostponedActivator<TContext> Creator;
        /// <summary>
        /// Views currently showing a context.
        /// </summary>
        private readonly List<TView> _views = new List<TView>();
        /// <summary>
        /// Views that are disabled and detached from the map, reused before any new view is
        /// instantiated; taken from the end so no elements shift.
        /// </summary>
        private readonly List<TView> _cache = new List<TView>();

        public GlobalMapItemsController()
        {
            // The callbacks are bound here, so queued items always come back to this instance's
            // ActivateView and CreateView.
            Activator = new PostponedActivator<TView>(ActivateView);
            Creator = new PostponedActivator<TContext>(CreateView);
        }

        protected void OnDestroy()
        {
            // Unbind runs first so a late Changed event cannot reach the lists after they are
            // cleared.
            Unbind();
            _views.Clear();
            _cache.Clear();
        }

        /// <summary>
        /// Unbinding first prevents a second subscription of the same handler. Clear moves every
        /// current view into the cache, and the set's whole Contexts is then replayed as additions,
        /// so rebinding reuses those views rather than instantiating.
        /// </summary>
        public void Bind(ObservableSetBase<TContext> collection)
        {
            Unbind();
            _collection = collection;
            _collection.Changed += OnItemsChanged;
            Clear();
            OnItemsChanged(_collection.Contexts, null);
        }

        public void Unbind()
        {
            if (_collection == null)
                return;
            _collection.Changed -= OnItemsChanged;
            _collection = null;
        }

        /// <summary>
        /// Added and removed are walked in step: the nth added context takes the view of the nth
        /// removed context. Example: added {A, B, C}, removed {X}: A takes X's view, and B and C
        /// come from the cache or CreateView. Added {A}, removed {X, Y}: A takes X's view, and Y's
        /// view goes to the cache in the loop after.
        /// </summary>
        private void OnItemsChanged(IEnumerable<TContext> added, IEnumerable<TContext> removed)
        {
            var removedEnumerator = removed != null ? removed.GetEnumerator() : null;
            if (added == null)
            {
                return;
            }
            foreach (var context in added)
            {
                TView foundView = null;
                if (removedEnumerator != null && removedEnumerator.MoveNext())
                {
                    var removedCx = removedEnumerator.Current;
                    // Matched by reference here, while RemoveView matches with Equals.
                    var ind = _views.FindIndex(v => removedCx == v.Context);
                    if (ind >= 0)
                    {
                        foundView = _views[ind];
                        foundView.SetContext(context);
                        OnViewUpdated(foundView, context);
                    }
                    else
                    {
                        // With no view found, the added context falls through to the cache or
                        // creation below.
                        Debug.LogWarning("Cannot remove cx, id = " + removedCx);
                    }
                }

                if (foundView == null)
                {
                    if (_cache.Count > 0)
                    {
                        var cnt = _cache.Count - 1;
                        foundView = _cache[cnt];
                        _cache.RemoveAt(cnt);
                        _views.Add(foundView);
                        foundView.SetContext(context);
                        OnViewUpdated(foundView, context);
                        // Only views taken from the cache are queued, since those were disabled by
                        // DeactivateView; views reassigned above stayed in _views and were never
                        // deactivated.
                        Activator.PostponeTargetActivation(foundView);
                    }
                    else
                    {
                        CreateView(context);
                    }
                }
            }

            // Removed contexts beyond the count of added ones have no partner and are removed
            // here.
            if (removedEnumerator != null)
            {
                while (removedEnumerator.MoveNext())
                {
                    RemoveView(removedEnumerator.Current);
                }
            }
            // Started once after all changes, so everything queued by this batch is handled by a
            // single coroutine.
            ActivateObjectsSmoothly();
        }

        protected override void ActivateObjectsSmoothly()
        {
            // One run at a time; nothing is started when both queues are empty or when the object
            // is inactive in the hierarchy, where Unity cannot start a coroutine.
            if (ActivationRunning)
                return;
            if (Activator.Empty && Creator.Empty)
                return;
            if (!gameObject.activeInHierarchy)
                return;
            ActivationRunning.Set(true);
            StartCoroutine(ActivateAndCreateCouroutine());
        }

        /// <summary>
        /// Creator is drained before Activator; after each TryActivateObjects(1) that returns false
        /// the loop waits one frame and tries again. ActivationRunning is cleared at the end so the
        /// next change can start a new run.
        /// </summary>
        private IEnumerator ActivateAndCreateCouroutine()
        {
            if (!Creator.Empty)
                while (!Creator.TryActivateObjects(1))
                    yield return null;
            if (!Activator.Empty)
                while (!Activator.TryActivateObjects(1))
                    yield return null;
            ActivationRunning.Set(false);
        }

        private void CreateView(TContext cx)
        {
            // NGUITools.AddChild parents the clone under this object; Initialize runs before the
            // first SetContext.
            var newObj = NGUITools.AddChild(gameObject, Template);
            var newView = newObj.GetComponent<TView>();
            newView.Initialize(this);
            _views.Add(newView);
            newView.SetContext(cx);
            OnViewUpdated(newView, cx);
        }

        private void RemoveView(TContext cx)
        {
            // A context with no matching view is ignored. The removed view keeps its old Context
            // until it is reused from the cache.
            var ind = _views.FindIndex(v => v.Context.Equals(cx));
            if (ind < 0)
                return;
            var view = _views[ind];
            _views.RemoveAt(ind);
            DeactivateView(view);
            _cache.Add(view);
        }

        private void ActivateView(TView view)
        {
            view.EnableSmooth();
        }

        private void DeactivateView(TView view) 
        {
            view.DisableSmooth();
        }

        protected virtual void OnViewUpdated(TView created, TContext cx)
        {
        }

        private void Clear()
        {
            foreach (var view in _views)
            {
                // Unlike RemoveView, the context is reset to null before the view is cached.
                view.SetContext(null);
                DeactivateView(view);
                _cache.Add(view);
            }
            _views.Clear();
        }

        [ContextMenu("Clear Cache")]
        public void ClearCache()
        {
            foreach (var view in _cache)
            {
                Destroy(view);
            }
            _cache.Clear();
        }
    }
}
