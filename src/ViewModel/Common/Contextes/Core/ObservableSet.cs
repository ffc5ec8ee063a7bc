namespace Assets.ViewModel.Common.Contextes.Core
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Contexts are keyed by a long id. Changed reports each batch of added and removed contexts in
    /// a single call.
    /// </summary>
    public abstract class ObservableSetBase<TContext>
        where TContext : class, IContext
    {
        protected readonly Dictionary<long, TContext> _contexts = new Dictionary<long, TContext>();

        protected ObservableSetBase()
        {
        }

        public delegate void ChangedDelegate(IEnumerable<TContext> added, IEnumerable<TContext> removed);

        public event ChangedDelegate Changed;

        public IEnumerable<TContext> Contexts
        {
            get { return _contexts.Values; }
        }

        public int Count
        {
            get { return _contexts.Count; }
        }

        protected void Raise(IEnumerable<TContext> added, IEnumerable<TContext> removed)
        {
            if (Changed != null)
                Changed(added, removed);
        }

        public void EnableChildren()
        {
            foreach (var context in Contexts)
                context.Enable();
        }

        public void DisableChildren()
        {
            foreach (var context in Contexts)
                context.Disable();
        }

        /// <summary>
        /// Children are disabled before they are dropped. No Changed event is raised here, so
        /// subscribers are not told which contexts went away.
        /// </summary>
        public virtual void Clear()
        {
            DisableChildren();
            _contexts.Clear();
        }
    }

    /// <summary>
    /// Keeps one context per key and reuses contexts instead of recreating them. Contexts that
    /// leave the set are disabled and cached for later reuse.
    /// </summary>
    public class ObservableSet<TContext, TValue> : ObservableSetBase<TContext>
        where TContext : class, IContext, ISettableContext<TValue>, IKeyAdapter, new()
        where TValue : class
    {
        private readonly Func<TValue, long> _valAdapter;
        private readonly Func<TContext> _fabric;

        private readonly List<TContext> _contextsToDelete = new List<TContext>();
        private readonly List<TContext> _contextsToAdd = new List<TContext>();
        private readonly List<TValue> _missingValues = new List<TValue>();
        private readonly List<TContext> _cache = new List<TContext>();

        public ObservableSet(Func<TValue, long> valueAdapter, Func<TContext> fabric)
        {
            _valAdapter = valueAdapter;
            _fabric = fabric;
        }

        public ObservableSet(Func<TValue, long> valueAdapter)
        {
            _valAdapter = valueAdapter;
            _fabric = () => new TContext();
        }

        public override void Clear()
        {
            base.Clear();
            _contextsToDelete.Clear();
            _contextsToAdd.Clear();
            _missingValues.Clear();
            _cache.Clear();
        }

        /// <summary>
        /// A null values argument removes every context. values is enumerated several times, so it
        /// must yield the same items on each pass. Values with equal keys end up with only the last
        /// one's context stored under that key.
        /// </summary>
        public void Set(IEnumerable<TValue> values)
        {
            if (values == null)
            {
                _contextsToDelete.AddRange(_contexts.Values);
                _contexts.Clear();
            }
            else
            {
                foreach (var kvp in _contexts)
                {
                    // This is a linear scan for each existing key, so the cost is existing count
                    // times value count.
                    if (values.FirstOrDefault(n => _valAdapter(n) == kvp.Key) == null)
                        _contextsToDelete.Add(kvp.Value);
                }

                // Removal waits until the enumeration ends, because removing from a Dictionary
                // while enumerating it throws.
                foreach (var toDelete in _contextsToDelete)
                    _contexts.Remove(toDelete.Key);

                foreach (var value in values)
                {
                    TContext context;
                    if (!_contexts.TryGetValue(_valAdapter(value), out context))
                    {
                        _missingValues.Add(value);
                        continue;
                    }

                    context.Set(value);
                }

                // Contexts freed in this call are reused first, most recently removed first. A
                // reused context counts as neither added nor removed. Example: old keys {1,2} and
                // new keys {2,3} move the context for key 1 to value 3 under key 3, and Changed is
                // not raised.
                foreach (var value in _missingValues)
                {
                    TContext context;
                    if (_contextsToDelete.Count > 0)
                    {
                        var last = _contextsToDelete.Count - 1;
                        context = _contextsToDelete[last];
                        _contextsToDelete.RemoveAt(last);
                    }
                    else
                    {
                        context = FetchContext();
                        _contextsToAdd.Add(context);
                    }
                    context.Set(value);
                    _contexts[_valAdapter(value)] = context;
                }
            }

            _missingValues.Clear();
            // Changed fires only when contexts were actually created or dropped, not when existing
            // ones only got new values.
            if (_contextsToAdd.Count == 0 && _contextsToDelete.Count == 0)
                return;

            // New contexts are enabled before handlers run, so handlers see them active. Removed
            // contexts are disabled only after handlers have seen them.
            foreach (var context in _contextsToAdd)
                context.Enable();

            Raise(_contextsToAdd, _contextsToDelete);

            foreach (var context in _contextsToDelete)
                context.Disable();

            _cache.AddRange(_contextsToDelete);
            _contextsToAdd.Clear();
            _contextsToDelete.Clear();
        }

        /// <summary>
        /// Takes the most recently cached context if there is one, otherwise creates a new one with
        /// the factory.
        /// </summary>
        private TContext FetchContext()
        {
            if (_cache.Count == 0)
                return _fabric();

            var last = _cache.Count - 1;
            var context = _cache[last];
            _cache.RemoveAt(last);

            context.Enable();
            return context;
        }
    }
}
