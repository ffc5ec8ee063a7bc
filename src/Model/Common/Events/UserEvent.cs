/*
 * Wraps events whose handlers also receive a UserReadContext as their first argument. Enqueue
 * passes the inner event to the main thread's UserEventQueue, which supplies the context and
 * merges repeats. Without that queue the call does nothing.
 */
using Assets.Model.Gameplay;

namespace Assets.Model.Common.Events
{
    public class UserEvent
    {
        private EventNoExcept<UserReadContext> _event;

        public UserEvent(string tag)
        {
            _event = new EventNoExcept<UserReadContext>(tag);
        }
        
        /// <summary>
        /// Returns the inner event so the caller can unsubscribe from it directly, as
        /// EventSubscriber does.
        /// </summary>
        public EventNoExcept<UserReadContext> Subscribe(System.Action<UserReadContext> handler, string tag = null)
        {
            _event.Subscribe(handler, tag);
            return _event;
        }

        public void Unsubscribe(System.Action<UserReadContext> handler)
        {
            _event.Unsubscribe(handler);
        }

        public void Enqueue()
        {
            // Unlike EventNoExcept.Enqueue, this queues the event even when no handler is
            // subscribed.
            var q = AppModel.MainThread.UserEventQueue;
            if (q != null)
            {
                q.Enqueue(_event);
            }
        }
    }

    public class UserEvent<TArg>
    {
        private EventNoExcept<UserReadContext, TArg> _event;

        public UserEvent(string tag)
        {
            _event = new EventNoExcept<UserReadContext, TArg>(tag);
        }

        public EventNoExcept<UserReadContext, TArg> Subscribe(System.Action<UserReadContext, TArg> handler, string tag = null)
        {
            _event.Subscribe(handler, tag);
            return _event;
        }

        public void Unsubscribe(System.Action<UserReadContext, TArg> handler)
        {
            _event.Unsubscribe(handler);
        }

        public void Enqueue(TArg arg)
        {
            // In the queue, the same event with equal arguments collapses into one pending
            // dispatch.
            var q = AppModel.MainThread.UserEventQueue;
            if (q != null)
            {
                q.Enqueue(_event, arg);
            }
        }
    }
}
