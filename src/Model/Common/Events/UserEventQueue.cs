/*
 * Gathers pending user events from any thread and, once TryDispatch manages to read the user,
 * delivers them all with that read context. Items sit in a set, so the same event, or the same
 * event with an equal argument, queued several times before a dispatch runs only once. Enqueue
 * adds items under a lock. TryDispatch copies and clears the set under that lock, then dispatches
 * outside it while the user read stays open, and Reset discards everything pending.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Assets.Model.Common.Logging;
using Assets.Dependencies.Logging;
using Assets.Model.Gameplay;
using UnityEngine;

namespace Assets.Model.Common.Events
{
    public class UserEventQueue
    {
        private interface IItem
        {
            void Dispatch(UserReadContext user);
        }

        private sealed class UserEventItem : IItem
        {
            private readonly EventNoExcept<UserReadContext> _event;

            public UserEventItem(EventNoExcept<UserReadContext> e)
            {
                _event = e;
            }

            /// <summary>
            /// Equality is by event reference, which is what lets the set merge repeated enqueues
            /// of one event.
            /// </summary>
            public override bool Equals(object other)
            {
                if (ReferenceEquals(this, other))
                {
                    return true;
                }

                var i = other as UserEventItem;
                if (i == null)
                {
                    return false;
                }

                return ReferenceEquals(_event, i._event);
            }

            public override int GetHashCode()
            {
                return _event != null ? _event.GetHashCode() : 0;
            }

            public void Dispatch(UserReadContext user)
            {
                _event.Dispatch(user);
            }

            public override string ToString()
            {
                return (_event.Tag ?? "?") + "(user)";
            }
        }

        private sealed class UserEventItem<TArg1> : IItem
        {
            private readonly EventNoExcept<UserReadContext, TArg1> _event;
            private readonly TArg1 _arg1;

            public UserEventItem(EventNoExcept<UserReadContext, TArg1> e, TArg1 arg1)
            {
                _event = e;
                _arg1 = arg1;
            }

            public override bool Equals(object other)
            {
                if (ReferenceEquals(this, other))
                {
                    return true;
                }

                var i = other as UserEventItem<TArg1>;
                if (i == null)
                {
                    return false;
                }

                // Items match when they point at the same event and their arguments are equal by
                // Equals. For example, the same event queued with 5 and again with 5 merges into
                // one item, while 5 and 6 stay as two.
                return ReferenceEquals(_event, i._event) && _arg1.Equals(i._arg1);
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    // Combines the argument hash with the event hash, so equal items land in the
                    // same bucket.
                    return (_arg1.GetHashCode() * 397) ^ (_event != null ? _event.GetHashCode() : 0);
                }
            }

            public void Dispatch(UserReadContext user)
            {
                _event.Dispatch(user, _arg1);
            }
            
            public override string ToString()
            {
                return (_event.Tag ?? "?") + "(user, " + _arg1.GetType().Name + ")";
            }
        }

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly object _lock = new object();
        private readonly HashSet<IItem> _items = new HashSet<IItem>();

        public bool TryDispatch()
        {
            try
            {
                // While the app is inactive, pending items are thrown away and the call counts as
                // done.
                if (!AppModel.IsActive)
                {
                    lock (_lock)
                    {
                        if (_items != null && _items.Count > 0)
                        {
                            _items.Clear();
                        }
                    }

                    return true;
                }

                // The read context is disposed after all the items have run.
                using (var m = AppModel.TryReadUser())
                {
                    // False reports that nothing was dispatched; the items are kept for a later
                    // call.
                    if (m == null)
                    {
                        return false;
                    }

                    HashSet<IItem> items;
                    lock (_lock)
                    {
                        if (_items == null || _items.Count == 0)
                        {
                            return true;
                        }

                        // Copying and clearing under the lock lets handlers or other threads
                        // enqueue into the emptied set for the next call. Iterating a set gives no
                        // guaranteed order between events.
                        items = new HashSet<IItem>(_items);
                        _items.Clear();
                    }

                    foreach (var item in items)
                    {
                        item.Dispatch(m);
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are logged and still count as done. Items already taken from the set are
                // not put back.
                Log.Error("TryDispatch", e);
            }

            return true;
        }

        public void Reset()
        {
            lock (_lock)
            {
                _items.Clear();
            }
        }

        public void Enqueue(EventNoExcept<UserReadContext> e)
        {
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }

            lock (_lock)
            {
                _items.Add(new UserEventItem(e));
            }
        }

        public void Enqueue<TArg1>(EventNoExcept<UserReadContext, TArg1> e, TArg1 arg1)
        {
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }

            lock (_lock)
            {
                _items.Add(new UserEventItem<TArg1>(e, arg1));
            }
        }
    }
}
