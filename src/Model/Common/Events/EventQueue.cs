/*
 * Collects deferred actions from any thread and runs them in the order they were added when
 * Dispatch is called. Each Enqueue overload wraps its event or delegate, together with the
 * arguments captured at that moment, into a parameterless action and appends it under a lock.
 * Dispatch takes the whole list under the same lock and runs it outside the lock. Events go
 * through their own exception-catching Dispatch, while bare delegates are wrapped so that any
 * exception is logged with the caller's tag.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Assets.Model.Common.Logging;
using Assets.Dependencies.Logging;
using UnityEngine;

namespace Assets.Model.Common.Events
{
    public class EventQueue
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly object _lock = new object();
        /// <summary>
        /// Dispatch replaces this list as a whole rather than clearing it, so a batch that is
        /// running is never touched by concurrent Enqueue calls.
        /// </summary>
        private List<Action> _actions = new List<Action>();

        public void Dispatch()
        {
            try
            {
                List<Action> actions;
                lock (_lock)
                {
                    if (_actions == null || _actions.Count == 0)
                    {
                        return;
                    }

                    // Swapping in a new list lets running actions enqueue more work. That work
                    // waits for the next Dispatch instead of extending this loop.
                    actions = _actions;
                    _actions = new List<Action>();
                }

                var len = actions.Count;
                for (var i = 0; i < len; i++)
                {
                    var act = actions[i];
                    act();
                }
            }
            catch (Exception e)
            {
                // Anything that escapes an action ends this batch. The actions left in the
                // swapped-out list are not run later, because nothing refers to that list any
                // more.
                Log.Error("Dispatch", e);
            }
        }

        public void Enqueue(EventNoExcept e)
        {
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }

            lock (_lock)
            {
                // This is a list, not a set: enqueuing the same event twice before Dispatch runs
                // its handlers twice.
                _actions.Add(e.Dispatch);
            }
        }

        public void Enqueue<TArg0>(EventNoExcept<TArg0> e, TArg0 arg0)
        {
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }

            lock (_lock)
            {
                // arg0 is captured here, so handlers see the value passed now even if the caller's
                // variable changes later.
                _actions.Add(() => e.Dispatch(arg0));
            }
        }

        public void Enqueue<TArg0, TArg1>(EventNoExcept<TArg0, TArg1> e, TArg0 arg0, TArg1 arg1)
        {
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }

            lock (_lock)
            {
                _actions.Add(() => e.Dispatch(arg0, arg1));
            }
        }

        public void Enqueue(string tag, Action a)
        {
            if (a == null)
            {
                throw new ArgumentNullException("a");
            }

            lock (_lock)
            {
                // The wrapper logs failures under tag, so one failing delegate does not end the
                // batch.
                _actions.Add(() =>
                {
                    try
                    {
                        a();
                    }
                    catch (Exception e)
                    {
                        LogActionError(tag, e);
                    }
                });
            }
        }

        public void Enqueue<TArg0>(string tag, Action<TArg0> a, TArg0 arg0)
        {
            if (a == null)
            {
                throw new ArgumentNullException("a");
            }

            lock (_lock)
            {
                _actions.Add(() =>
                {
                    try
                    {
                        a(arg0);
                    }
                    catch (Exception e)
                    {
                        LogActionError(tag, e);
                    }
                });
            }
        }

        public void Enqueue<TArg0, TArg1>(string tag, Action<TArg0, TArg1> a, TArg0 arg0, TArg1 arg1)
        {
            if (a == null)
            {
                throw new ArgumentNullException("a");
            }

            lock (_lock)
            {
                _actions.Add(() =>
                {
                    try
                    {
                        a(arg0, arg1);
                    }
                    catch (Exception e)
                    {
                        LogActionError(tag, e);
                    }
                });
            }
        }

        public void Enqueue<TArg0, TArg1, TArg2>(string tag, Action<TArg0, TArg1, TArg2> a, TArg0 arg0, TArg1 arg1, TArg2 arg2)
        {
            if (a == null)
            {
                throw new ArgumentNullException("a");
            }

            lock (_lock)
            {
                _actions.Add(() =>
                {
                    try
                    {
                        a(arg0, arg1, arg2);
                    }
                    catch (Exception e)
                    {
                        LogActionError(tag, e);
                    }
                });
            }
        }

        /// <summary>
        /// Shared by all the tagged overloads; the message reads "tag: action thrown exception -
        /// message".
        /// </summary>
        private static void LogActionError(string tag, Exception e)
        {
            Log.Error(string.Format("{0}: action thrown exception - {1}", tag, e.Message), e);
        }
    }
}
