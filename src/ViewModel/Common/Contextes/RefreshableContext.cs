using Assets.Dependencies.Logging;
namespace Assets.ViewModel.Common.Contextes
{
    using System;
    using System.Reflection;
    using Model.Common.Logging;
    using Core;
    using Model.Gameplay;
    using Model;

    /// <summary>
    /// Enabling queues a first refresh. The first refresh with a user runs Initialize once per
    /// instance, then Subscribe, then Refresh. With no user it runs RefreshFake instead. All of
    /// this happens on the main thread.
    /// </summary>
    public abstract class RefreshableContext : Context
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        protected RefreshableContextSubscriber Subscriber;

        private bool _initialized;
        private bool _enabled;
        private readonly ContextChildren _children;
        /// <summary>
        /// A value other than None means RefreshImpl is already queued. Further flags are merged in
        /// until that refresh runs.
        /// </summary>
        private RefreshableMask _mask;
        private bool _fakeMode;

        protected RefreshableContext()
        {
            Subscriber = new RefreshableContextSubscriber(MarkAsDirtyByEvent);
            _children = new ContextChildren(this);
        }

        protected virtual void Initialize(UserReadContext user)
        {
        }

        protected virtual void Subscribe(UserReadContext user)
        {
        }

        protected virtual void Refresh(UserReadContext user)
        {
        }

        protected virtual void RefreshOnNormalized(UserReadContext user)
        {
            Refresh(user);
        }

        protected virtual void RefreshFake()
        {
        }

        protected virtual void OnEnabled()
        {
        }

        protected virtual void OnDisabled()
        {
        }

        protected virtual void EnableChildren()
        {
            _children.Enable();
        }

        protected virtual void DisableChildren()
        {
            _children.Disable();
        }

        protected void MarkAsDirty()
        {
            MarkAsDirty(RefreshableMask.None, false);
        }

        /// <summary>
        /// Drops all subscriptions and adds FirstRefresh, so Subscribe runs again on the next
        /// refresh. Initialize does not run again.
        /// </summary>
        protected void MarkAsDirtyAndResubscribe()
        {
            MarkAsDirty(RefreshableMask.None, true);
        }

        public sealed override bool Enabled
        {
            get { return _enabled; }
        }

        public void DisableContext()
        {
            DisableImpl();
        }

        protected sealed override void EnableImpl()
        {
            AppModel.MainThread.CheckCurrent();

            if (_enabled)
                return;

            _enabled = true;
            // The mask is overwritten here, which discards any flags left over from before the
            // last disable.
            _mask = RefreshableMask.FirstRefresh;
            AppViewModel.RefreshQueue.Enqueue(RefreshImpl);
            OnEnabled();
            EnableChildren();
        }

        protected sealed override void DisableImpl()
        {
            AppModel.MainThread.CheckCurrent();

            if (!_enabled)
                return;

            _enabled = false;
            // The queued refresh is removed but _mask is left as it is. The next Enable overwrites
            // it.
            AppViewModel.RefreshQueue.Dequeue(RefreshImpl);
            Subscriber.Unsubscribe();
            DisableChildren();
            OnDisabled();
        }

        private void MarkAsDirty(RefreshableMask mask, bool resubscribe)
        {
            AppModel.MainThread.CheckCurrent();

            // Marks on a disabled context are ignored without logging, unlike marks raised by
            // events.
            if (!_enabled)
                return;

            if (resubscribe == false)
            {
                mask |= RefreshableMask.MarkAsDirty;
            }
            else
            {
                Subscriber.Unsubscribe();
                mask |= RefreshableMask.MarkAsDirty | RefreshableMask.FirstRefresh;
            }

            EnqueueRefresh(mask);
        }

        private void MarkAsDirtyByEvent(RefreshableMask mask)
        {
            AppModel.MainThread.CheckCurrent();

            if (mask == RefreshableMask.None)
            {
                Log.ErrorFormat("{0} - MarkAsDirty() is called with empty mask", GetType().Name);
                return;
            }

            if (!_enabled)
            {
                Log.ErrorFormat("{0} - MarkAsDirty() is called for disabled context by event\nFlag: {1}", GetType().Name, mask);
                return;
            }

            EnqueueRefresh(mask);
        }

        private void EnqueueRefresh(RefreshableMask mask)
        {
            // Only the first mark enqueues a refresh. Example: events A and B arriving before the
            // queue runs produce one refresh with A|B.
            if (_mask != RefreshableMask.None)
            {
                _mask |= mask;
            }
            else
            {
                _mask = mask;
                AppViewModel.RefreshQueue.Enqueue(RefreshImpl);
            }
        }

        private void RefreshImpl(UserReadContext user)
        {
            AppModel.MainThread.CheckCurrent();

            var mask = _mask;
            if (mask == RefreshableMask.None)
            {
                Log.ErrorFormat("{0} - Refresh() is called but mask is empty", GetType().Name);
                return;
            }

            // The mask is cleared before subclass code runs, so a MarkAsDirty during the refresh
            // queues a new pass.
            _mask = RefreshableMask.None;

            if (!_enabled)
            {
                if ((mask & RefreshableMask.FirstRefresh) == 0)
                    Log.ErrorFormat("{0} - Refresh() is called in disabled state but mask does not contain FirstRefresh flag", GetType().Name);

                return;
            }

            if ((mask & RefreshableMask.FirstRefresh) != 0)
            {
                if (user == null)
                {
                    _fakeMode = true;
                }
                else
                {
                    _fakeMode = false;

                    if (!_initialized)
                    {
                        Initialize(user);
                        _initialized = true;
                    }

                    Subscribe(user);
                }
            }

            // Fake mode ends only on a FirstRefresh that has a user. Ordinary dirty marks keep
            // refreshing fake even after a user becomes available.
            if (_fakeMode || user == null)
            {
                RefreshFake();
            }
            else
            {
                // RefreshOnNormalized runs only when the mask is exactly EventOnNormalized. Any
                // extra flag leads to a full Refresh.
                if (mask == RefreshableMask.EventOnNormalized)
                    RefreshOnNormalized(user);
                else
                    Refresh(user);
            }
        }
    }

    /// <summary>
    /// The list keeps queue order and the set gives fast membership checks. Removed entries are set
    /// to null in place, so indexes used by a running pass stay valid.
    /// </summary>
    public class RefreshableContextQueue
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private bool _processing;

        private readonly System.Collections.Generic.List<Action<UserReadContext>> _refreshes = new System.Collections.Generic.List<Action<UserReadContext>>();
        private readonly System.Collections.Generic.HashSet<Action<UserReadContext>> _setRefreshes = new System.Collections.Generic.HashSet<Action<UserReadContext>>();

        public void Enqueue(Action<UserReadContext> refresh)
        {
            AppModel.MainThread.CheckCurrent();

            if (refresh == null)
                throw new ArgumentNullException("refresh");

            // Enqueuing an action that is already queued moves it to the end: its old slot is
            // nulled.
            if (!_setRefreshes.Add(refresh))
            {
                var index = _refreshes.IndexOf(refresh);
                if (index < 0)
                {
                    Log.ErrorFormat("{0}: refresh has not been found in list but exists in set (must never happens)",
                        refresh.Target == null ? null : refresh.Target.GetType().Name);
                }
                else
                {
                    _refreshes[index] = null;
                    Log.WarnFormat(
                        "{0}: double adding, refresh has been moved to the end of the queue (must never happens)",
                        refresh.Target == null ? null : refresh.Target.GetType().Name);
                }
            }
            _refreshes.Add(refresh);
        }

        public void Dequeue(Action<UserReadContext> refresh)
        {
            AppModel.MainThread.CheckCurrent();

            if (refresh == null)
                throw new ArgumentNullException("refresh");

            if (_setRefreshes.Remove(refresh))
            {
                var index = _refreshes.IndexOf(refresh);
                if (index < 0)
                {
                    Log.ErrorFormat("{0}: refresh has not been found in list on removing (must never happens)",
                        refresh.Target == null ? null : refresh.Target.GetType().Name);
                }
                else
                {
                    _refreshes[index] = null;
                }
            }
        }

        public void Refresh()
        {
            Refresh(false);
        }

        public bool TryRefresh()
        {
            return Refresh(true);
        }

        /// <summary>
        /// Returns false only in try mode when the user cannot be read. The queue is then left
        /// untouched for a later attempt.
        /// </summary>
        private bool Refresh(bool tryLockUserContext)
        {
            try
            {
                AppModel.MainThread.CheckCurrent();

                if (_refreshes.Count == 0)
                    return true;

                // A nested call, for example from inside a refresh, does not run anything. Entries
                // it queued are picked up by the outer loop.
                if (_processing)
                {
                    Log.Warn("Refresh is called but queue is already under processing");
                    return true;
                }

                _processing = true;

                UserReadContext user;
                // While the app is inactive, refreshes get a null user, so contexts switch to fake
                // mode.
                if (!AppModel.IsActive)
                {
                    user = null;
                }
                else if (!tryLockUserContext)
                {
                    user = AppModel.ReadUser();
                }
                else
                {
                    user = AppModel.TryReadUser();
                    if (user == null)
                    {
                        _processing = false;
                        return false;
                    }
                }

                try
                {
                    while (true)
                    {
                        // Repeats until a pass adds nothing. Example: with 5 entries and 2
                        // enqueued during the pass, the first 5 are dropped and the remaining 2
                        // run in the next round.
                        var count = _refreshes.Count;

                        for (var i = 0; i < count; i++)
                        {
                            var refresh = _refreshes[i];
                            if (refresh == null)
                                continue;

                            // Taken out of the set before the call, so the refresh can enqueue
                            // itself again.
                            _setRefreshes.Remove(refresh);
                            _refreshes[i] = null;

                            try
                            {
                                // One failing refresh is logged, and the rest still run.
                                refresh(user);
                            }
                            catch (Exception e)
                            {
                                Log.Error("Refresh error: " + e.Message, e);
                            }
                        }

                        if (count == _refreshes.Count)
                        {
                            _refreshes.Clear();
                            break;
                        }

                        _refreshes.RemoveRange(0, count);

                        Log.InfoFormat("{0} refreshes have been added during processing", _refreshes.Count);
                    }
                }
                finally
                {
                    // The read context is disposed only after all passes have finished.
                    if (user != null)
                        user.Dispose();
                }
            }
            catch (Exception e)
            {
                Log.Error("REFRESH ERROR: " + e.Message, e);
            }

            _processing = false;
            return true;
        }
    }
}
