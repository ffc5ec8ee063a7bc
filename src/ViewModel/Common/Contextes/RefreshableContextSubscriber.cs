/*
 * Turns many kinds of model events into calls of one markAsDirty callback, so a view context
 * learns that it must refresh. User normalization events report RefreshableMask.EventOnNormalized.
 * Every other Enable overload reports RefreshableMask.EventDefault, in some overloads only after a
 * filter on the event argument. Most subscriptions go through the owned EventSubscriber, plain
 * add/remove events keep their detach actions in a chained delegate, and the normalization event
 * is held in its own field. Unsubscribe undoes all three kinds at once.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Common.Events;
using Assets.Model;
using Assets.Model.Gameplay;
using UserEvent = Assets.Model.Common.Events.UserEvent;

namespace Assets.ViewModel.Common.Contextes
{
	public class RefreshableContextSubscriber
	{
		private readonly Action<RefreshableMask> _markAsDirty;
		/// <summary>
		/// Both handlers are created once in the constructor, so the identical delegate instance
		/// passed to Subscribe or add can later be passed to Unsubscribe or remove.
		/// </summary>
		private readonly Action<UserReadContext> _markAsDirtyOnNormalized;
		private readonly Action _markAsDirtyOnOther;
		private readonly EventSubscriber _subscriber;
		/// <summary>
		/// Non-null exactly while subscribed to a normalization event; it makes EnableOnNormalized
		/// idempotent and tells DisableOnNormalized what to detach.
		/// </summary>
		private UserEvent _onUserNormalized;
		private Action _removePlainEvents = () => { };

		public RefreshableContextSubscriber(Action<RefreshableMask> markAsDirty)
		{
			if (markAsDirty == null) throw new ArgumentNullException("markAsDirty");
			_subscriber = new EventSubscriber();
			_markAsDirty = markAsDirty;
			_markAsDirtyOnNormalized = u => _markAsDirty(RefreshableMask.EventOnNormalized);
			_markAsDirtyOnOther = () => _markAsDirty(RefreshableMask.EventDefault);
		}

		public void Unsubscribe()
		{
			_subscriber.Unsubscribe();
			// Swapped for a no-op before running, so each stored remove runs once and a repeated
			// or re-entrant Unsubscribe finds nothing left to detach.
			var remove = _removePlainEvents;
			_removePlainEvents = () => { };
			remove();
			DisableOnNormalized();
		}

		#region OnNormalized event

		public void EnableOnNormalized()
		{
			// A second call is ignored, even one for another user, until DisableOnNormalized
			// clears the field.
			if (_onUserNormalized != null) return;
			using (var model = AppModel.ReadUserOrUseCurrent())
			{
				_onUserNormalized = model.Normalization.OnNormalized;
				_onUserNormalized.Subscribe(_markAsDirtyOnNormalized, null);
			}
		}

		public void EnableOnNormalized(UserReadContext user)
		{
			if (_onUserNormalized != null) return;
			_onUserNormalized = user.Normalization.OnNormalized;
			_onUserNormalized.Subscribe(_markAsDirtyOnNormalized, null);
		}

		public void DisableOnNormalized()
		{
			if (_onUserNormalized == null) return;
			_onUserNormalized.Unsubscribe(_markAsDirtyOnNormalized);
			_onUserNormalized = null;
		}

		#endregion

		#region Base events

		public void Enable(EventNoExcept e)
		{
			_subscriber.Subscribe(e, () => _markAsDirtyOnOther());
		}

		/// <summary>
		/// A plain event (a drop-down's OnItemSelected): add and remove attach and detach the handler.
		/// </summary>
		public void Enable(Action<Action> add, Action<Action> remove)
		{
			add(_markAsDirtyOnOther);
			// The caller's add runs now, and remove is chained onto the detach delegate that
			// Unsubscribe invokes.
			_removePlainEvents += () => remove(_markAsDirtyOnOther);
		}

		public void Enable<TArg0>(EventNoExcept<TArg0> e)
		{
			_subscriber.Subscribe<TArg0>(e, a => _markAsDirtyOnOther());
		}

		public void Enable<TArg0>(EventNoExcept<TArg0> e, TArg0 arg0)
		{
			_subscriber.Subscribe<TArg0>(e, a =>
			{
				// Only an argument equal to arg0 under the default equality comparer marks the
				// context dirty.
				if (EqualityComparer<TArg0>.Default.Equals(a, arg0)) _markAsDirtyOnOther();
			});
		}

		public void Enable<TArg0>(EventNoExcept<TArg0> e, Func<TArg0, bool> pred)
		{
			_subscriber.Subscribe<TArg0>(e, a =>
			{
				if (pred(a)) _markAsDirtyOnOther();
			});
		}

		public void Enable<TArg0, TArg1>(EventNoExcept<TArg0, TArg1> e)
		{
			_subscriber.Subscribe<TArg0, TArg1>(e, (a0, a1) => _markAsDirtyOnOther());
		}

		public void Enable<TArg0, TArg1>(EventNoExcept<TArg0, TArg1> e, Func<TArg0, TArg1, bool> pred)
		{
			_subscriber.Subscribe<TArg0, TArg1>(e, (a0, a1) =>
			{
				if (pred(a0, a1)) _markAsDirtyOnOther();
			});
		}

		public void Enable<TArg>(string tag = null)
		{
			_subscriber.Subscribe<TArg>(tag, a => _markAsDirtyOnOther());
		}

		public void Enable<TArg>(Func<TArg, bool> pred, string tag = null)
		{
			_subscriber.Subscribe<TArg>(tag, a =>
			{
				if (pred(a)) _markAsDirtyOnOther();
			});
		}

		#endregion

		#region User events

		public void Enable(UserEvent e)
		{
			// The user passed along with user events is ignored; only the firing matters.
			_subscriber.Subscribe(e, u => _markAsDirtyOnOther());
		}

		public void Enable<TArg>(Assets.Model.Common.Events.UserEvent<TArg> e)
		{
			_subscriber.Subscribe<TArg>(e, (u, a) => _markAsDirtyOnOther());
		}

		public void Enable<TArg>(Assets.Model.Common.Events.UserEvent<TArg> e, TArg arg)
		{
			_subscriber.Subscribe<TArg>(e, (u, a) =>
			{
				if (EqualityComparer<TArg>.Default.Equals(a, arg)) _markAsDirtyOnOther();
			});
		}

		public void Enable<TArg>(Assets.Model.Common.Events.UserEvent<TArg> e, Func<TArg, bool> pred)
		{
			_subscriber.Subscribe<TArg>(e, (u, a) =>
			{
				if (pred(a)) _markAsDirtyOnOther();
			});
		}

		#endregion
	}
}
