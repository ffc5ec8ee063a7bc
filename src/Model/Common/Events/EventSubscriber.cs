/*
 * Collects undo actions for subscriptions so a consumer can drop them all at once through Dispose
 * or Unsubscribe. Each Subscribe overload registers the handler with its event and appends the
 * matching removal to one multicast delegate.
 */
using System;
using Assets.Model.Gameplay;

namespace Assets.Model.Common.Events
{
    public sealed class EventSubscriber : IDisposable
    {
        private static readonly Action Empty = () => { };

        private Action _unsubscriber = Empty;

        public void Dispose()
        {
            Unsubscribe();
        }

        public void Unsubscribe()
        {
            // Resetting before invoking makes a second call, or Dispose after Unsubscribe, do
            // nothing. The removals run in the order the subscriptions were made.
            var op = _unsubscriber;
            _unsubscriber = Empty;
            op();
        }

        public void Subscribe(EventNoExcept e, Action action)
        {
            e.Subscribe(action);
            _unsubscriber += () => e.Unsubscribe(action);
        }
        
        public void Subscribe<TArg0>(EventNoExcept<TArg0> e, Action<TArg0> action)
        {
            e.Subscribe(action);
            _unsubscriber += () => e.Unsubscribe(action);
        }

        public void Subscribe<TArg0, TArg1>(EventNoExcept<TArg0, TArg1> e, Action<TArg0, TArg1> action)
        {
            e.Subscribe(action);
            _unsubscriber += () => e.Unsubscribe(action);
        }
        
        public void Subscribe<TArg>(string tag, Action<TArg> action)
        {
            StaticEvent.SubscribeAsyncOnMainThread(tag, action);
            // StaticEvent.Unsubscribe removes the action from both its main-thread list and its
            // synchronous list, so one removal fits either kind of subscription.
            _unsubscriber += () => StaticEvent.Unsubscribe(action);
        }

        public void SubscribeSync<TArg>(string tag, Action<TArg> action)
        {
            StaticEvent.SubscribeSync(tag, action);
            _unsubscriber += () => StaticEvent.Unsubscribe(action);
        }

        public void Subscribe(UserEvent e, Action<UserReadContext> action)
        {
            // UserEvent.Subscribe returns its inner event, and the removal goes to that event
            // directly.
            var ee = e.Subscribe(action);
            _unsubscriber += () => ee.Unsubscribe(action);
        }

        public void Subscribe<TArg>(UserEvent<TArg> e, Action<UserReadContext, TArg> action)
        {
            var ee = e.Subscribe(action);
            _unsubscriber += () => ee.Unsubscribe(action);
        }
    }
}
