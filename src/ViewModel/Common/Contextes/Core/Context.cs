/*
 * Base class for view-model contexts. It forwards the explicit IContext Enable and Disable calls
 * to abstract hooks for subclasses, and it keeps per-instance name caches of bound properties and
 * commands. It resolves binding paths by handing itself to ContextHelper.Find, together with a
 * converter for the wanted kind of leaf.
 */
using System;
using System.Collections.Generic;

namespace Assets.ViewModel.Common.Contextes.Core
{
    public abstract class Context : IBindingTargetCache, IContext
    {
        /// <summary>
        /// Created on first registration, so a context that never registers anything holds no
        /// dictionaries.
        /// </summary>
        private Dictionary<string, Property> _propertiesCache;
        private Dictionary<string, Delegate> _commandCache;
        public abstract bool Enabled { get; }

        protected abstract void EnableImpl();
        protected abstract void DisableImpl();

        protected Context()
        {
        }

        void IContext.Enable()
        {
            EnableImpl();
        }

        void IContext.Disable()
        {
            DisableImpl();
        }

        void IBindingTargetCache.RegisterProperty(string name, Property value)
        {
            if (_propertiesCache == null)
            {
                _propertiesCache = new Dictionary<string, Property>();
            }
            // Indexer assignment means registering an existing name replaces the earlier entry
            // instead of throwing.
            _propertiesCache[name] = value;
        }

        void IBindingTargetCache.RegisterCommand(string name, Delegate value)
        {
            if (_commandCache == null)
            {
                _commandCache = new Dictionary<string, Delegate>();
            }
            _commandCache[name] = value;
        }

        bool IBindingTargetCache.TryGetProperty(string name, out Property value)
        {
            // Before any registration, the lookup reports a miss with a null value instead of
            // touching the dictionary.
            if (_propertiesCache == null)
            {
                value = null;
                return false;
            }
            return _propertiesCache.TryGetValue(name, out value);
        }

        bool IBindingTargetCache.TryGetCommand(string name, out Delegate value)
        {
            if (_commandCache == null)
            {
                value = null;
                return false;
            }
            return _commandCache.TryGetValue(name, out value);
        }

        public Delegate FindCommand(IBindingPath path, IBinding binding)
        {
            // The path is walked with this context as the root, and the leaf segment becomes a
            // delegate for a method of that name.
            return ContextHelper.Find(this, path.GetEnumerator(), binding, ContextHelper.NodeToDelegate);
        }

        public Property FindProperty(IBindingPath path, IBinding binding)
        {
            return ContextHelper.Find(this, path.GetEnumerator(), binding, ContextHelper.NodeToProperty);
        }

        public Collection FindCollection(IBindingPath path, IBinding binding)
        {
            return ContextHelper.Find(this, path.GetEnumerator(), binding, ContextHelper.NodeToCollection);
        }
    }
}
