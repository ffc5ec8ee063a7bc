/*
 * Brings a user's game state forward to a given time by applying scheduled events in time order.
 * In Full mode every normalizable object is asked for its next event, and the earliest due one is
 * applied repeatedly until none remain before the target. A final event then advances to the
 * target itself. Light mode skips the event loop. SetMode snapshots the normalization time,
 * resources and local storages on entering Light and restores them on leaving it, unless
 * restoreResources is false.
 */
namespace Assets.Model.Gameplay.Normalization
{
    using System;
    using System.Collections.Generic;
    using Common;
    using Model.Common.Logging;
    using Assets.Dependencies.Logging;
    using Common.SceneObjects;
    using Common.SceneObjectTypes.Info;

    public static class Normalizer
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public static NormalizationMode Mode { get; private set; }

        private class SavedStorage
        {
            public Resources Resources { get; set; }

            public SceneObject Building { get; set; }
        }

        private static DateTime _fullModeNormalizationTime;
        private static Resources _fullModeUserAccountResources;
        private static List<SavedStorage> _localStorages = new List<SavedStorage>();

        public static void SetMode(UserEditContext user, NormalizationMode mode, bool restoreResources = true)
        {
            // Setting the current mode again does nothing, so an existing Light snapshot is not
            // overwritten.
            if (Mode == mode)
            {
                return;
            }

            Mode = mode;

            if (mode == NormalizationMode.Light)
            {
                _fullModeNormalizationTime = user.Normalization.Time;
                _fullModeUserAccountResources = user.Resources.Raw;
                if (AppModel.Settings.Features.LocalStorage.Enabled)
                {
                    _localStorages.Clear();
                    foreach (var b in user.Sector.GetActiveBuildings())
                    {
                        var info = b.Type.BuildingInfo.GetLevelInfo(b.Level);
                        // Only buildings whose current level has a local storage limit have their
                        // storage saved.
                        if (info.LocalStorageLimit != null)
                        {
                            _localStorages.Add(new SavedStorage{Building = b, Resources = b.BuildingInfo.LocalStorage});
                        }
                    }
                }
            }
            else
            {
                if (restoreResources)
                {
                    user.Normalization.Time = _fullModeNormalizationTime;
                    user.Resources.Set(_fullModeUserAccountResources);
                    if (AppModel.Settings.Features.LocalStorage.Enabled)
                    {
                        foreach (var s in _localStorages)
                        {
                            s.Building.BuildingInfo.LocalStorage = s.Resources;
                        }
                    }
                }
            }
        }

        public static DateTime Normalize(UserEditContext user)
        {
            return Normalize(user, AppModel.ServerTime.UtcNow);
        }

        public static DateTime Normalize(UserEditContext user, DateTime time)
        {
            time = NormalizeTime(time);
            // Normalization never moves backward: a target earlier than the current normalization
            // time leaves state untouched and returns the current time.
            if (user.Normalization.Time > time)
            {
                return user.Normalization.Time;
            }

            var hasGain = false;

            if (Mode == NormalizationMode.Full)
            {
                var normalizables = user.RawGameData.GetNormalizableList();

                INEvent normalizationEvent;
                // Objects are re-queried after every applied event, so each pass sees the state
                // left by the previous one.
                while ((normalizationEvent = GetNextEvent(user, normalizables, time)) != null)
                {
                    ProcessEvent(user, normalizationEvent);
                    hasGain = true;
                }
            }

            // The final event runs only if the events did not already land exactly on the target;
            // in Light mode it is the only event applied.
            if (user.Normalization.Time != time)
            {
                ProcessEvent(user, MakeFinalEvent(time));
            }

            // hasGain is true only if Full mode applied at least one event.
            user.Buying.Update(hasGain);
            user.Normalization.OnNormalized.Enqueue();

            return user.Normalization.Time;
        }

        private static INEvent MakeFinalEvent(DateTime time)
        {
            return Mode == NormalizationMode.Full ? new NEvent(time) : new NEventLight(time);
        }

        /// <summary>
        /// Returns the earliest event due at or before time. Each accepted candidate narrows time
        /// to its own, so a later object replaces it only with an earlier or equal time, and equal
        /// times go to the later object. Returns null when nothing is due.
        /// </summary>
        private static INEvent GetNextEvent(UserEditContext cx, IEnumerable<INormalizable> objects, DateTime time)
        {
            INEvent result = null;
            foreach (var o in objects)
            {
                var e = o.GetNextEvent(cx, time);
                if (e == null)
                {
                    continue;
                }
                if (e.Time > time)
                {
                    continue;
                }
                result = e;
                time = result.Time;
            }
            return result;
        }

        private static void ProcessEvent(UserEditContext user, INEvent e)
        {
            var time = user.Normalization.Time;
            // An event earlier than the current time still runs, but it does not move the clock
            // back; a warning is logged instead.
            if (time <= e.Time)
            {
                user.Normalization.Time = e.Time;
            }
            else
            {
                Log.WarnFormat("NEvent normalization time is in past: {0} < {1}, {2}, {3}", e.Time, time, e, user.Id);
            }

            // The event receives the normalization time from before it was applied as fromTime.
            e.Process(user, time);
        }

        /// <summary>
        /// Rounds up to the next multiple of 1000 ticks (100 microseconds). For example, ticks
        /// ending in 12345 become 13000, and exact multiples are unchanged.
        /// </summary>
        public static DateTime NormalizeTime(DateTime time)
        {
            var d = time.Ticks % 1000;
            if (d != 0)
            {
                time = new DateTime(time.Ticks + 1000 - d);
            }
            return time;
        }
    }
}
