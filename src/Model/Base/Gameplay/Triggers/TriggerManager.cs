/*
 * Collects client-side trigger events, sends them to the server in batches, and caches trigger
 * pack definitions by id. Each event method checks Enabled and queues an event under _lock.
 * SendEvents picks queued events whose type was not sent within the last minute, stamps those
 * types, dequeues them and runs one SendTriggerEventsCmd, starting no other while _cmd is set; the
 * command clears _cmd when it finishes. UpdatePacks, GetPackById and GetKnownPackIds share the
 * pack dictionary under the same lock, and Clear resets everything and aborts a pending send.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay.Triggers.Commands;
using Assets.Model.Base.Gameplay.Triggers.Data;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Network.GameServer;
using Assets.Model.Gameplay;

namespace Assets.Model.Base.Gameplay.Triggers
{
    public class TriggerManager
    {
        /// <summary>
        /// Events waiting to be sent; added and removed under _lock.
        /// </summary>
        private readonly List<TriggerEvent> _events;
        /// <summary>
        /// Time each event type (as int) was last sent, used to hold that type back for _timeout.
        /// </summary>
        private readonly Dictionary<int, DateTime> _lastSentByEventType;
        private readonly Dictionary<int, TriggerPack> _triggerPackById;
        /// <summary>
        /// Non-null while a send is running; set by SendEvents and cleared by the command's finish
        /// callback or by Clear.
        /// </summary>
        private volatile IGameCmd _cmd;
        private readonly TimeSpan _timeout = TimeSpan.FromMinutes(1);
        private readonly object _lock = new object();

        public TriggerManager()
        {
            _events = new List<TriggerEvent>();
            _lastSentByEventType = new Dictionary<int, DateTime>();
            _triggerPackById = new Dictionary<int, TriggerPack>();
        }

        public void SendEvents(UserReadContext user)
        {
            if (user == null)
            {
                return;
            }

            if (!Enabled)
            {
                return;
            }

            // One batch at a time: new events stay queued until the running command finishes.
            if (_cmd != null)
            {
                return;
            }

            DateTime time = AppModel.ServerTime.UtcNow;
            List<TriggerEvent> triggerEventsToSend = GetEventsToSend(time);

            if (triggerEventsToSend.Count == 0)
            {
                return;
            }

            // IfFinished resets _cmd so a later SendEvents call can start the next batch.
            var cmd = new SendTriggerEventsCmd(triggerEventsToSend).IfFinished(_ => _cmd = null);
            _cmd = cmd;
            foreach (var triggerEvent in triggerEventsToSend)
            {
                // Stamped before the command runs, so the one-minute hold starts whatever the
                // command's outcome.
                _lastSentByEventType[(int)triggerEvent.EventType] = time;
            }
            // Events held back by the throttle stay queued and are reconsidered on a later call.
            RemoveEvents(triggerEventsToSend);
            cmd.Execute();
        }

        public void Clear()
        {
            lock (_lock)
            {
                _events.Clear();
                _lastSentByEventType.Clear();
                _triggerPackById.Clear();
                // Cleared before Abort so SendEvents can start a new batch after the reset.
                var cmdCopy = _cmd;
                if (cmdCopy != null)
                {
                    _cmd = null;
                    cmdCopy.Abort();
                }
            }
        }

        public void NoPurchaseBankVisit()
        {
            if (!Enabled)
            {
                return;
            }
            double goldMoney;
            int availableCount;
            // Values are copied out and the user context released before the event is queued.
            using (UserReadContext user = AppModel.ReadUser())
            {
                goldMoney = user.Resources.Raw.GoldMoney;
                availableCount = user.Workers.AvailableCount;
            }
            AddEvent(new TriggerEvent(AppModel.UserId, TriggerEventType.NoPurchasesBankVisit, availableCount, goldMoney));
        }

        public void BattleReportsVisit()
        {
            if (!Enabled)
            {
                return;
            }

            AddEvent(new TriggerEvent(AppModel.UserId, TriggerEventType.BattleReportOpened));
        }

        public void OtherTechIsInProgress()
        {
            if (!Enabled)
            {
                return;
            }
            AddEvent(new TriggerEvent(AppModel.UserId, TriggerEventType.BoostResearch));
        }

        public void NotEnoughConstructionWorkers()
        {
            if (!Enabled)
            {
                return;
            }
            int availableWorkers;
            using (UserReadContext user = AppModel.ReadUser())
            {
                availableWorkers = user.Workers.AvailableCount;
            }
            AddEvent(new TriggerEvent(AppModel.UserId, TriggerEventType.OutOfWorkers, availableWorkers));
        }

        public void TechTreeOpened()
        {
            if (!Enabled)
            {
                return;
            }
            AddEvent(new TriggerEvent(AppModel.UserId, TriggerEventType.TechTreeOpened));
        }

        public void SkillTreeOpened()
        {
            if (!Enabled)
            {
                return;
            }
            AddEvent(new TriggerEvent(AppModel.UserId, TriggerEventType.SkillTreeOpened));
        }

        private List<TriggerEvent> GetEventsToSend(DateTime time)
        {
            List<TriggerEvent> events;
            lock (_lock)
            {
                // Copied under the lock so filtering can run without holding it.
                events = _events.ToList();
            }
            return events
                .Where(e =>
                {
                    int intType = (int)e.EventType;
                    DateTime lastSent;
                    // The check uses stamps from before this batch, so several queued events of
                    // one type all go out together. Example: two OutOfWorkers events queued with
                    // no earlier send both pass; one queued 30 seconds after that send waits until
                    // the minute has passed.
                    return !_lastSentByEventType.TryGetValue(intType, out lastSent) || lastSent.Add(this._timeout) < time;
                })
                .ToList();
        }

        private void AddEvent(TriggerEvent triggerEvent)
        {
            lock (_lock)
            {
                _events.Add(triggerEvent);
            }
        }

        private void RemoveEvents(IEnumerable<TriggerEvent> events)
        {
            lock (_lock)
            {
                foreach (TriggerEvent triggerEvent in events)
                {
                    // Remove takes out the first matching entry for each sent event.
                    _events.Remove(triggerEvent);
                }
            }
        }

        /// <summary>
        /// Read from settings on every call, so a settings change takes effect on the next event or
        /// send.
        /// </summary>
        public bool Enabled { get { return AppModel.Settings.Features.TriggersEnabled; } }

        public TriggerPack GetPackById(int id)
        {
            TriggerPack pack;
            lock (_lock)
            {
                _triggerPackById.TryGetValue(id, out pack);
            }
            return pack;
        }

        public List<int> GetKnownPackIds()
        {
            List<int> packs;
            lock(_lock)
            {
                // Keys are copied so callers can use the list after the lock is released.
                packs = _triggerPackById.Keys.ToList();
            }
            return packs;
        }

        public void UpdatePacks(List<TriggerPack> packs)
        {
            // Null or empty input leaves the cache unchanged.
            if(packs == null || packs.Count == 0)
            {
                return;
            }
            lock(_lock)
            {
                foreach (var pack in packs)
                {
                    // A pack with an id already cached replaces the older one; entries are removed
                    // only by Clear.
                    _triggerPackById[pack.TriggerPackId] = pack;
                }
            }
        }
    }
}
