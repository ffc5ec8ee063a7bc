/*
 * Offers process-wide events keyed by argument type. The nested generic class holds, for each
 * TArg, one event whose handlers run later on the main thread and one whose handlers run at once.
 * DispatchEnqueue feeds both, so each subscriber picks its delivery mode when it subscribes.
 */
using System;

namespace Assets.Model.Common.Events
{
    public static class StaticEvent
    {
        private static class Events<TArg>
        {
            /// <summary>
            /// Each closed Events&lt;TArg&gt; type has its own static pair, named after the type;
            /// for string these are "String (main)" and "String (sync)".
            /// </summary>
            private static readonly EventNoExcept<TArg> MainThreadEvent = new EventNoExcept<TArg>(typeof(TArg).Name + " (main)");
            private static readonly EventNoExcept<TArg> SyncEvent = new EventNoExcept<TArg>(typeof(TArg).Name + " (sync)");
            
            public static void Subscribe(string tag, Action<TArg> action, bool enqueueToMainThread)
            {
                if (enqueueToMainThread)
                {
                    MainThreadEvent.Subscribe(action, tag);
                }
                else
                {
                    SyncEvent.Subscribe(action, tag);
                }
            }

            public static void Unsubscribe(Action<TArg> action)
            {
                MainThreadEvent.Unsubscribe(action);
                SyncEvent.Unsubscribe(action);
            }

            public static void DispatchEnqueue(TArg arg)
            {
                // Main-thread handlers are only queued here. The synchronous handlers then run on
                // the caller's thread before this method returns.
                MainThreadEvent.Enqueue(arg);
                SyncEvent.Dispatch(arg);
            }
        }

        public static void SubscribeAsyncOnMainThread<TArg>(string tag, Action<TArg> action)
        {
            Events<TArg>.Subscribe(tag, action, true);
        }
        
        public static void SubscribeSync<TArg>(string tag, Action<TArg> action)
        {
            Events<TArg>.Subscribe(tag, action, false);
        }

        public static void Unsubscribe<TArg>(Action<TArg> action)
        {
            Events<TArg>.Unsubscribe(action);
        }

        public static void DispatchEnqueue<TArg>(TArg arg)
        {
             Events<TArg>.DispatchEnqueue(arg);
        }
    }
}
