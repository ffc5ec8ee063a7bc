/*
 * Provides events with zero, one or two arguments whose handlers cannot break each other. Dispatch
 * calls every subscribed handler in subscription order and logs, rather than rethrows, an
 * exception from any one of them. Handlers live in an EventHandlerCollection, an immutable array
 * that is replaced as a whole by compare-and-swap. Dispatch can therefore walk a snapshot without
 * locking while other threads, or the handlers themselves, subscribe and unsubscribe. Enqueue
 * defers a dispatch to the main thread's EventQueue, which later calls Dispatch with the arguments
 * captured at enqueue time.
 */
using System;
using Assets.Model.Common.Logging;
using Assets.Dependencies.Logging;
using UnityEngine;

namespace Assets.Model.Common.Events
{
    public abstract class EventNoExceptBase
    {
        /// <summary>
        /// Names the event in error logs; it may be null.
        /// </summary>
        public readonly string Tag;

        protected EventNoExceptBase(string tag)
        {
            Tag = tag;
        }

        private static readonly ILog Log = LogManager.GetLogger("EventNoExcept");

        protected void LogCall(string handlerTag, object action)
        {
        }

        /// <summary>
        /// Logs which event and which handler tag failed, with the exception attached, for example
        /// "Tag: handler H thrown exception - message".
        /// </summary>
        protected void LogError(string handlerTag, Exception e)
        {
            Log.Error(string.Format("{0}: handler {1} thrown exception - {2}", Tag, handlerTag, e.Message), e, null);
        }
    }

    public sealed class EventNoExcept : EventNoExceptBase
    {
        private struct Handler
        {
            public Action Action;
            public string Tag;
        }

        private EventHandlerCollection<Handler> _handlers = new EventHandlerCollection<Handler>();

        public EventNoExcept(string tag = null) : base(tag) { }

        /// <summary>
        /// There is no duplicate check: subscribing the same delegate twice makes it run twice per
        /// dispatch.
        /// </summary>
        public void Subscribe(Action action, string tag = null)
        {
            _handlers.Add(new Handler
            {
                Action = action,
                Tag = tag,
            });
        }

        /// <summary>
        /// Removes only the first entry whose delegate equals action, so a delegate subscribed
        /// twice needs two calls. An unknown delegate is ignored.
        /// </summary>
        public void Unsubscribe(Action action)
        {
            _handlers.Remove(h => h.Action == action);
        }

        public void Enqueue()
        {
            // With no handlers nothing is queued. Handlers are read again at dispatch time, so the
            // set of handlers at that point is the one that counts.
            if (_handlers.Get() == null)
            {
                return;
            }
            
            var q = AppModel.MainThread.EventQueue;
            // Without a main-thread queue the event is dropped silently.
            if (q == null)
            {
                return;
            }
            
            q.Enqueue(this);
        }

        public void Dispatch()
        {
            // This is a snapshot: changes that handlers make during the loop take effect from the
            // next dispatch.
            var hh = _handlers.Get();
            if (hh == null)
            {
                return;
            }

            var len = hh.Length;
            for (var i = 0; i < len; i++)
            {
                var h = hh[i];
                try
                {
                    LogCall(h.Tag, h.Action);
                    h.Action();
                }
                catch (Exception e)
                {
                    LogError(h.Tag, e);
                }
            }
        }
    }

    public sealed class EventNoExcept<TArg0> : EventNoExceptBase
    {
        public struct Handler
        {
            public Action<TArg0> Action;
            public string Tag;
        }

        private EventHandlerCollection<Handler> _handlers = new EventHandlerCollection<Handler>();

        public EventNoExcept(string tag = null) : base(tag) { }

        public void Subscribe(Action<TArg0> action, string tag = null)
        {
            _handlers.Add(new Handler
            {
                Action = action,
                Tag = tag,
            });
        }

        public void Unsubscribe(Action<TArg0> action)
        {
            _handlers.Remove(h => h.Action == action);
        }

        public void Enqueue(TArg0 arg0)
        {
            if (_handlers.Get() == null)
            {
                return;
            }
            
            var q = AppModel.MainThread.EventQueue;
            if (q == null)
            {
                return;
            }
            
            q.Enqueue(this, arg0);
        }

        public void Dispatch(TArg0 arg0)
        {
            var hh = _handlers.Get();
            if (hh == null)
            {
                return;
            }

            var len = hh.Length;
            for (var i = 0; i < len; i++)
            {
                var h = hh[i];
                try
                {
                    LogCall(h.Tag, h.Action);
                    h.Action(arg0);
                }
                catch (Exception e)
                {
                    LogError(h.Tag, e);
                }
            }
        }
    }

    public sealed class EventNoExcept<TArg0, TArg1> : EventNoExceptBase
    {
        private struct Handler
        {
            public Action<TArg0, TArg1> Action;
            public string Tag;
        }

        private EventHandlerCollection<Handler> _handlers = new EventHandlerCollection<Handler>();

        public EventNoExcept(string tag = null) : base(tag) { }

        public void Subscribe(Action<TArg0, TArg1> action, string tag = null)
        {
            _handlers.Add(new Handler
            {
                Action = action,
                Tag = tag,
            });
        }

        public void Unsubscribe(Action<TArg0, TArg1> action)
        {
            _handlers.Remove(h => h.Action == action);
        }

        public void Enqueue(TArg0 arg0, TArg1 arg1)
        {
            if (_handlers.Get() == null)
            {
                return;
            }
            
            var q = AppModel.MainThread.EventQueue;
            if (q == null)
            {
                return;
            }
            
            q.Enqueue(this, arg0, arg1);
        }

        public void Dispatch(TArg0 arg0, TArg1 arg1)
        {
            var hh = _handlers.Get();
            if (hh == null)
            {
                return;
            }

            var len = hh.Length;
            for (var i = 0; i < len; i++)
            {
                var h = hh[i];
                try
                {
                    LogCall(h.Tag, h.Action);
                    h.Action(arg0, arg1);
                }
                catch (Exception e)
                {
                    LogError(h.Tag, e);
                }
            }
        }
    }

    /// <summary>
    /// Holds a handler array in an object field that is swapped atomically. Arrays are never
    /// changed after they are published, so a reader using Get always sees a complete, stable
    /// array. An empty collection is represented by null, not by a zero-length array.
    /// </summary>
    public class EventHandlerCollection<THandler>
    {
        private object _handlers;

        public THandler[] Get()
        {
            return (THandler[])_handlers;
        }
        
        public void Add(THandler handler)
        {
            while (true)
            {
                var hh = Get();
                THandler[] a;
                if (hh == null)
                {
                    a = new[] { handler };
                }
                else
                {
                    var len = hh.Length;
                    a = new THandler[len + 1];
                    Array.Copy(hh, a, len);
                    a[len] = handler;
                }

                // Publishes the copy only if no other thread has replaced the array since it was
                // read. Otherwise the loop retries with the fresh array, so concurrent adds are
                // not lost.
                if (System.Threading.Interlocked.CompareExchange(ref _handlers, a, hh) == hh)
                    break;
            }
        }

        public void Remove(Func<THandler, bool> predicate)
        {
            while (true)
            {
                var hh = Get();
                if (hh == null)
                {
                    break;
                }

                var hhl = hh.Length;
                var r = -1;
                for (var i = 0; i < hhl; i++)
                {
                    if (predicate(hh[i]))
                    {
                        r = i;
                        break;
                    }
                }
                if (r == -1)
                {
                    break;
                }

                THandler[] a;
                // Removing the last handler returns the collection to null, which is the state
                // Enqueue and Dispatch test for.
                if (hhl == 1)
                {
                    a = null;
                }
                else
                {
                    var len = hhl - 1;
                    a = new THandler[len];
                    // Copies the parts before and after index r around the gap. For example, hh =
                    // [A, B, C] with r = 1 gives len 2; A is copied into a[0] and C into a[1],
                    // giving [A, C].
                    if (r > 0)
                    {
                        Array.Copy(hh, a, r);
                    }
                    if (r < len)
                    {
                        Array.Copy(hh, r + 1, a, r, len - r);
                    }
                }

                // Uses the same compare-and-swap retry as Add. The search is redone on each retry
                // because another thread may have moved or removed the match.
                if (System.Threading.Interlocked.CompareExchange(ref _handlers, a, hh) == hh)
                    break;
            }
        }
    }
}
