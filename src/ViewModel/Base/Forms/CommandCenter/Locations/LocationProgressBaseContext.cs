/*
 * Turns a location's mine state into display values: the collected/limit resource text, the fill
 * fraction, whether collection is open, and formatted time strings. The abstract base holds either
 * a user location reference or a location note, and the two Set overloads store it and mark the
 * context dirty. Refresh runs Update, which takes its numbers from the subclass's
 * GetProgressParameters and IsAvailableToCollect. LocationProgressContext adds
 * RefreshOnNormalized, which recomputes values and the stop time and switches off its normalized
 * subscription once collection has ended. Null or non-positive durations show "0" or a localized
 * collect label instead of a countdown.
 */
using System;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Locations;
using Assets.Model.Gameplay.Locations;
using Assets.Model.Base.Gameplay.Locations.Notes;
using Assets.Model.Gameplay.Locations.Notes;
using Assets.Model.Gameplay.Units;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.Model;

namespace Assets.ViewModel.Base.Forms.CommandCenter.Locations
{
    public abstract class LocationProgressBaseContext : RefreshableContext
    {
        /// <summary>
        /// LocationRef takes priority in RefreshOnNormalized, and LocationNote is read only while
        /// the reference is null.
        /// </summary>
        protected UserRef<Location> LocationRef;
        protected LocationNote LocationNote;

        public readonly StringProperty AvailableResources = new StringProperty();
        public readonly FloatProperty Progress = new FloatProperty();
        public readonly StringProperty MaxCollectionTime = new StringProperty();
        public readonly BoolProperty AvailableToCollect = new BoolProperty();
        public readonly StringProperty StopTime = new StringProperty();

        protected abstract bool IsAvailableToCollect(UserReadContext user);
        protected abstract void GetProgressParameters(UserReadContext user, out double collectedResources, out double limitResources, out float progressValue);

        public void Set(UserRef<Location> locationRef)
        {
            // A null reference is ignored, so the previous reference stays and no refresh is
            // queued.
            if (locationRef.IsNull)
                return;

            LocationRef = locationRef;
            MarkAsDirty();
        }

        public void Set(LocationNote locationNote)
        {
            // A null note is ignored in the same way, keeping the earlier note.
            if (locationNote == null)
                return;

            LocationNote = locationNote;
            MarkAsDirty();
        }

        protected override void Subscribe(UserReadContext user)
        {
            // Refreshes are driven by normalized updates and by unit state changes.
            Subscriber.EnableOnNormalized(user);
            Subscriber.Enable<Unit>(user.Units.OnUnitStateChanged);
        }

        protected override void Refresh(UserReadContext user)
        {
            Update(user);
        }

        protected virtual void Update(UserReadContext user)
        {
            double collectedResources;
            double limitResources;
            float progressValue;
            GetProgressParameters(user, out collectedResources, out limitResources, out progressValue);

            // Both values are rounded up for display, so 12.3 collected against a limit of 50
            // shows "13/50".
            AvailableResources.SetWithFormat("{0}/{1}", Math.Ceiling(collectedResources), Math.Ceiling(limitResources));
            Progress.Set(progressValue);
            AvailableToCollect.Set(IsAvailableToCollect(user));
        }

        protected static string ValidateTime(TimeSpan? val)
        {
            // A null, zero or negative span gives "0", while a positive span such as 90 minutes is
            // formatted with three values.
            return val == null || !CheckDuration(val) ?
                   "0" :
                   FormatHelper.GetDateTimeString(val.Value, DateFormatModes.ThreeValues);
        }

        protected static bool CheckDuration(TimeSpan? time)
        {
            // A zero span counts as finished, just like a missing one.
            return time != null && time.Value.TotalSeconds > 0;
        }
    }

    public class LocationProgressContext : LocationProgressBaseContext
    {
        public readonly StringProperty NextCollectionTime = new StringProperty();

        protected override void RefreshOnNormalized(UserReadContext user)
        {
            // Starts as a zero span, so with neither a reference nor a note StopTime shows "0".
            var leftTime = new TimeSpan?(new TimeSpan());
            if (!LocationRef.IsNull)
            {
                // Refreshes the resource, progress and time fields on each normalized update
                // before the stop time is checked.
                Update(user);
                var curLocation = LocationRef.Get(user);
                leftTime = user.Locations.GetLeftMineStopTime(curLocation);

                // When CheckLastMaxCollectionTime is true or the stop time is null or not
                // positive, further normalized refreshes are turned off.
                if (user.Locations.CheckLastMaxCollectionTime(curLocation) || !CheckDuration(leftTime))
                {
                    Subscriber.DisableOnNormalized();
                }
            }
            else if (LocationNote != null)
            {
                // A note has no user-side location, so its stop time comes from the location notes
                // and the progress values are not updated.
                leftTime = AppModel.LocationNotes.GetLeftMineStopTime(LocationNote);
            }
            StopTime.Set(ValidateTime(leftTime));
        }

        protected override bool IsAvailableToCollect(UserReadContext user)
        {
            var timeCollecting = user.Locations.GetMineLeftNextCollectionTime(LocationRef.Get(user));
            // Collection is open when no wait remains; a wait of -5 seconds gives true.
            return timeCollecting == null || timeCollecting.Value.TotalSeconds <= 0;
        }

        protected override void GetProgressParameters(UserReadContext user, out double collectedResources, out double limitResources, out float progressValue)
        {
            var location = LocationRef.Get(user);
            // Each value falls back to 0 without a location, and the buffer percent becomes a
            // fraction, so 75 gives 0.75.
            collectedResources = location != null ? user.Locations.GetMineResourceCollected(location) : 0;
            limitResources = location != null ? location.GameData.MineData.CollectedResourceLimit : 0;
            progressValue = location != null ? (float)user.Locations.GetMineResourceBufferFilledPercent(location) / 100.0f : 0;
        }

        protected override void Update(UserReadContext user)
        {
            base.Update(user);
            // The base fields are already set by this point, even for a null reference, from the
            // zero fallbacks.
            if (LocationRef.IsNull)
                return;

            var location = LocationRef.Get(user);
            var timeCollecting = user.Locations.GetMineLeftNextCollectionTime(location);
            NextCollectionTime.Set(SetNextCollectionTime(timeCollecting));
            MaxCollectionTime.Set(ValidateTime(user.Locations.GetMineLeftMaxCollectionTime(location)));
        }

        private static string SetNextCollectionTime(TimeSpan? timeSpan)
        {
            // With no positive wait left, the button text asks to collect instead of showing a
            // countdown.
            return timeSpan == null || !CheckDuration(timeSpan) ?
                   Localizer.Instance.Localize("forms-commandCenter-locationsButtonCollectResources") :
                   FormatHelper.GetDateTimeString(timeSpan.Value, DateFormatModes.Full);
        }
    }
}
