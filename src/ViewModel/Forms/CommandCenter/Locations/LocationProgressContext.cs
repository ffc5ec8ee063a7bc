/*
 * Tracks one mine's collection progress for a row: accumulated resources against the buffer limit,
 * time to the next collection and to the maximum, stop time, and whether collection is available.
 * Set(user, location) classifies the mine into one of four states and fills every property.
 * Set(locationNote) only stores the note, so a note row gets only StopTime on refresh. Subscribe
 * enables normalized refreshes only once a location or note has been set. On each refresh, a full
 * mine or one whose stop time has run out has its state recomputed and the normalized subscription
 * turned off.
 */
using System;
using System.Reflection;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Common.Logging;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Locations;
using Assets.Model.Gameplay.Locations.Notes;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Units;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.Dependencies.Logging;
using Misc = Assets.Model.Common.Misc;

namespace Assets.ViewModel.Forms.CommandCenter.Locations
{
    public class LocationProgressContext : RefreshableContext
    {
        /// <summary>
        /// Full and Empty stop collection. The two in-progress states differ by whether the next
        /// collection time has already passed.
        /// </summary>
        private enum State
        {
            InProgressUnavailable,
            InProgressAvailable,
            Full,
            Empty
        }

        private State _state;
        /// <summary>
        /// True in the Full and Empty states, false while in progress. It is written only by
        /// FullUpdate.
        /// </summary>
        private bool _stopCollection;

        private Location _location;
        private LocationNote _locationNote;

        #region Properties

        public readonly StringProperty AvailableResources = new StringProperty();
        public readonly FloatProperty Progress = new FloatProperty();
        public readonly StringProperty MaxCollectionTime = new StringProperty();
        public readonly StringProperty NextCollectionTime = new StringProperty();
        public readonly BoolProperty AvailableToCollect = new BoolProperty();
        public readonly StringProperty StopTime = new StringProperty();

        #endregion

        #region Initialization
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// UpdateState must run first, because FullUpdate reads _state.
        /// </summary>
        public void Set(UserReadContext user, Location location)
        {
            _location = location;

            UpdateState(user, location);
            FullUpdate(user, location);
        }

        /// <summary>
        /// Only the note is stored. StopTime is filled on the next normalized refresh.
        /// </summary>
        public void Set(LocationNote locationNote)
        {
            _locationNote = locationNote;
        }

        #endregion

        #region Subscription
        protected override void Subscribe(UserReadContext user)
        {
            if (_location != null || _locationNote != null)
            {
                Subscriber.EnableOnNormalized(user);
            }
        }
        #endregion

        #region Refreshing
        protected override void RefreshOnNormalized(UserReadContext user)
        {
            // Starts as a zero span, which ValidateTime shows as "0" when neither a location nor a
            // note is set.
            TimeSpan? stopTime = default(TimeSpan);
            if (_location != null)
            {
                stopTime = user.Locations.GetLeftMineStopTime(_location);
                // The state is recomputed and refreshing stops once the mine is full or its stop
                // time is no longer positive. SimpleUpdate still runs on this last refresh.
                if (user.Locations.CheckLastMaxCollectionTime(_location) || !CheckDuration(stopTime))
                {
                    UpdateState(user, _location);
                    FullUpdate(user, _location);
                    Subscriber.DisableOnNormalized();
                }

                SimpleUpdate(user, _location);
            }
            else if (_locationNote != null)
            {
                stopTime = AppModel.LocationNotes.GetLeftMineStopTime(_locationNote);
            }
            StopTime.Set(ValidateTime(stopTime));
        }

        private void FullUpdate(UserReadContext user, Location location)
        {
            switch (_state)
            {
                case State.InProgressUnavailable:
                    _stopCollection = false;
                    AvailableToCollect.Set(false);
                    break;
                case State.InProgressAvailable:
                    _stopCollection = false;
                    AvailableToCollect.Set(true);
                    break;
                case State.Full:
                    _stopCollection = true;
                    AvailableToCollect.Set(false);
                    break;
                case State.Empty:
                    _stopCollection = true;
                    AvailableToCollect.Set(false);
                    break;
            }
            Console.WriteLine(_stopCollection);
            SimpleUpdate(user, location);
        }


        private void SimpleUpdate(UserReadContext user, Location location)
        {
            var maxCollectionTime = user.Locations.GetMineLeftMaxCollectionTime(location);
            MaxCollectionTime.Set(ValidateTime(maxCollectionTime));

            var nextCollectionTime = user.Locations.GetMineLeftNextCollectionTime(location);
            NextCollectionTime.Set(SetNextCollectionTime(nextCollectionTime));

            // Both figures are rounded up, so 12.2 collected with a limit of 300 shows "13/300".
            var availableResources = Math.Ceiling(user.Locations.GetMineResourceCollected(location));
            var limit = Math.Ceiling(location.GameData.MineData.CollectedResourceLimit);
            AvailableResources.Set(String.Format("{0}/{1}", availableResources, limit));

            // Converts the percentage to a fraction, so 45 becomes 0.45.
            Progress.Set((float)user.Locations.GetMineResourceBufferFilledPercent(location) / 100);
        }

        private void UpdateState(UserReadContext user, Location location)
        {
            // Full is checked first, so a mine that is both full and out of stop time is classed
            // as Full.
            if (user.Locations.CheckLastMaxCollectionTime(location))
            {
                _state = State.Full;
            }

            else if (!CheckDuration(user.Locations.GetLeftMineStopTime(location)))
            {
                _state = State.Empty;
            }
            // This assignment runs only when neither the Full nor the Empty result above applies, so
            // _state then ends up as one of the two in-progress values.
            else
            {
                _state = CheckDuration(user.Locations.GetMineLeftNextCollectionTime(location)) ? State.InProgressUnavailable : State.InProgressAvailable;
            }
            Log.Info("New State = " + _state);
        }

        #endregion

        #region
        private string ValidateTime(TimeSpan? val)
        {
            // A null span, or one CheckDuration rejects, is shown as "0".
            return val.HasValue && CheckDuration(val.Value) ? Misc.DateFormatHelper.GetDateTimeString(val.Value, Misc.DateFormatModes.Full, false, false) : "0";
        }

        private string SetNextCollectionTime(TimeSpan? val)
        {
            // When no wait remains, the text becomes the localized collect button label instead of
            // a time.
            return val.HasValue && CheckDuration(val.Value) ? Misc.DateFormatHelper.GetDateTimeString(val.Value, Misc.DateFormatModes.Full, false, false) : Localizer.Instance.Localize("forms-commandCenter-locationsButtonCollectResources");
        }

        private bool CheckDuration(TimeSpan? val)
        {
            // Only the hour, minute and second components are tested. Null, negative spans and
            // spans with none of these above zero, such as 500 milliseconds, return false.
            return val != null && (val.Value.Seconds > 0 || val.Value.Minutes > 0 || val.Value.Hours > 0);
        }
        #endregion
    }
}
