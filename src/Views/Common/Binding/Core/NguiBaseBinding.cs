/*
 * Base component for UI bindings that resolve BindingPath values against data contexts found up
 * the GameObject hierarchy. At start, and whenever a context changes, UpdateContext registers the
 * subclass's paths once, unbinds, scans ancestors for NguiDataContext components and
 * NguiMasterPath prefixes, then calls the subclass's Bind and OnChange. If the object cannot
 * update when asked, the update is deferred through a dirty flag and run when the component is
 * next enabled. Subclasses look up properties, commands and collections through the Find helpers,
 * which return null instead of throwing.
 */
using System.Collections.Generic;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.Views.Common.Utils;
using UnityEngine;

namespace Assets.Views.Common.Binding.Core
{
    public abstract class NguiBaseBinding : InstantiateInitBehaviour, IBinding
    {
        /// <summary>
        /// Guards RegisterPaths so subclass paths are added to _paths only once per component.
        /// </summary>
        private bool _pathsRegistered;
        /// <summary>
        /// Set when an update was deferred; consumed by LazyContextUpdate.
        /// </summary>
        private bool _contextDirty;
        private bool _controllersUpdated;

        public event System.Action OnBindingValueProcessed;

        protected abstract void RegisterPaths();

        protected NguiBaseBinding()
        { }

        /// <summary>
        /// A path's Depth indexes _dataContexts, with 0 being the nearest context.
        /// </summary>
        private readonly List<BindingPath> _paths = new List<BindingPath>();
        private readonly List<NguiDataContext> _dataContexts = new List<NguiDataContext>();

        protected virtual bool CanUpdateContext
        {
            get { return IsStarted && gameObject.activeSelf && gameObject.activeInHierarchy; }
        }

        protected virtual bool UseLazyContextUpdate
        {
            get { return true; }
        }

        protected virtual bool CheckControllersEveryUpdate
        {
            get { return false; }
        }

        protected bool ContextUpdating { get; private set; }

        [ContextMenu("Force Update Context")]
        public void UpdateContext()
        {
            // Unbind runs before the postpone check, so a deferred update still drops the old
            // bindings right away; Bind and OnChange run only after the contexts have been
            // collected.
            ContextUpdating = true;
            RegisterPathsInternal();
            Unbind();
            if (TryPostponeContextUpdate())
                return;

            NotifyControllers();

            Bind();
            OnChange();

            ContextUpdating = false;
        }

        public void ResetContext()
        {
            Unbind();
        }

        private void RegisterPathsInternal()
        {
            if(_pathsRegistered)
                return;
            _pathsRegistered = true;
            RegisterPaths();
        }

        /// <summary>
        /// The ref lets a null subclass field be replaced by an empty path, so the field and the
        /// registered entry are the same object.
        /// </summary>
        protected void RegisterPath(ref BindingPath path)
        {
            if (path == null)
                path = new BindingPath(string.Empty);
            _paths.Add(path);
        }

        /// <summary>
        /// When the path is not yet parsed, emptiness is judged from its raw string.
        /// </summary>
        protected void RegisterNotEmptyPath(BindingPath path)
        {
            if(path != null && !path.Empty)
                _paths.Add(path);
        }

        protected void Awake()
        {
            OnAwake();
        }

        protected sealed override void OnEnabling()
        {
            // Runs any deferred context update before the subclass's own enable handling.
            LazyContextUpdate();
            OnEnabled();
        }

        protected sealed override void OnStarting()
        {
            OnStart();
            UpdateContext();
        }

        protected void OnDestroy()
        {
            Unbind();
            OnDestroyed();
        }

        private NguiDataContext GetDataContext(BindingPath path)
        {
            if (path == null)
            {
                Debug.LogError("BindingPath cannot be null", this);
                return null;
            }

            path.Validate();
            if (path.Empty)
            {
                Debug.LogError("BindingPath cannot be empty", this);
                return null;
            }

            if(!_paths.Contains(path))
                Debug.LogError("BindingPath is not registered: "+path, this);

            // Depth 0, also used when the path has no depth, picks the nearest context; negative
            // depths, MaxDepth included, and depths past the collected contexts yield null. An
            // unregistered path is logged but still resolved.
            int depth = path.Depth.HasValue ? path.Depth.Value : 0;
            if(_dataContexts.Count == 0 || depth < 0 || depth >= _dataContexts.Count)
                return null;
            return _dataContexts[depth];
        }

        protected IContext GetContext(BindingPath path)
        {
            var dContext = GetDataContext(path);
            return dContext == null ? null : dContext.Context;
        }

        protected System.Delegate FindCommand(BindingPath path)
        {
            var c = GetContext(path);
            if (c == null)
                return null;
            // Any exception from the context lookup is swallowed and reported as null, as in the
            // other Find helpers.
            try
            {
                return c.FindCommand(path, this);
            }
            catch
            {
                return null;
            }
        }

        protected Property FindProperty(BindingPath path)
        {
            var c = GetContext(path);
            if (c == null)
                return null;
            try
            {
                return c.FindProperty(path, this);
            }
            catch
            {
                return null;
            }
        }

        protected Collection FindCollection(BindingPath path)
        {
            var c = GetContext(path);
            if (c == null)
                return null;
            try
            {
                return c.FindCollection(path, this);
            }
            catch
            {
                return null;
            }
        }

        protected Property<T> FindProperty<T>(BindingPath path)
        {
            var res = FindProperty(path);
            if (res == null)
                return null;
            // A NotFoundProperty is converted to the requested type instead of failing the cast.
            var f = res as NotFoundProperty;
            if (f != null)
                return f.Convert<T>();
            return res as Property<T>;
        }

        protected virtual void OnEnabled()
        { }

        protected virtual void OnAwake()
        { }

        protected virtual void OnStart()
        { }

        protected virtual void Bind()
        { }

        protected virtual void Unbind()
        { }

        protected virtual void OnChange()
        {
            BaseOnChange();
        }

        protected void BaseOnChange()
        {
            if (OnBindingValueProcessed != null)
                OnBindingValueProcessed();
        }

        protected virtual void OnDestroyed()
        { }

        private bool TryPostponeContextUpdate()
        {
            if (UseLazyContextUpdate && !CanUpdateContext)
            {
                _contextDirty = true;
                return true;
            }
            return false;
        }

        private void LazyContextUpdate()
        {
            if (UseLazyContextUpdate && _contextDirty && CanUpdateContext)
            {
                _contextDirty = false;
                UpdateContext();
            }
        }

        protected void Unsubscribe(ref Property p)
        {
            // The caller's reference is cleared too, so a second call does nothing.
            if (p != null)
            {
                p.OnChange -= OnChange;
                p = null;
            }
        }

        protected void Unsubscribe<T>(ref Property<T> p)
        {
            if (p != null)
            {
                p.OnChange -= OnChange;
                p = null;
            }
        }

        [ContextMenu("Notify Controllers")]
        private void NotifyControllers()
        {
            // Contexts are collected only once by default. Repeated calls rebuild _dataContexts
            // from scratch.
            if(_controllersUpdated && !CheckControllersEveryUpdate)
                return;
            _controllersUpdated = true;
            _dataContexts.Clear();

            // Only as many contexts as the deepest registered path needs are collected; e.g. paths
            // "#1.x" and "y" give maxDepth 1, so the nearest two contexts.
            int maxDepth = 0;
            for(int i=0; i<_paths.Count; ++i)
            {
                var path = _paths[i];
                path.Validate();
                var pathDepth = _paths[i].Depth;
                if (pathDepth.HasValue && pathDepth.Value > maxDepth)
                    maxDepth = pathDepth.Value;

                // Master prefixes are rebuilt by the upward walk below.
                path.ClearMasterPaths();
            }

            var ignore = GetComponent<NguiIgnoreMasterPath>();
            // -1 when absent, so no master path is skipped.
            var ignoreCount = ignore == null ? -1 : ignore.IgnoreCount;

            var node = gameObject.transform;
            // index counts contexts found so far and is incremented before ProcessMasterPath, so a
            // master path on a context's own GameObject applies to the next depth. The walk stops
            // once maxDepth+1 contexts are collected or the root is passed.
            for (int index = 0; node != null && index <= maxDepth; node = node.parent)
            {
                var controller = node.GetComponent<NguiDataContext>();
                if (controller != null)
                {
                    ++index;
                    _dataContexts.Add(controller);
                }
                ProcessMasterPath(node, index, ref ignoreCount);
            }
        }

        private void ProcessMasterPath(Transform node, int currentDepth, ref int ignoreCount)
        {
            var mp = node.GetComponent<NguiMasterPath>();
            if (mp != null)
            {
                // The first ignoreCount master paths met on the way up are skipped, each using up
                // one from the count.
                if (ignoreCount-- > 0)
                    return;

                for (int i = 0; i < _paths.Count; ++i)
                {
                    var path = _paths[i];
                    int depth = path.Depth.HasValue ? path.Depth.Value : 0;
                    // Masters are added nearest first; BindingPath's enumerator replays them
                    // outermost first.
                    if (depth == currentDepth)
                        path.AddMasterPath(mp.MasterPath);
                }
            }
        }
    }
}
