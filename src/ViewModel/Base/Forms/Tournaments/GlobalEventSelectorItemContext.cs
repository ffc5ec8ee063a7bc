/*
 * Base item for a global event or tournament entry, shown either as a sector button or as a list
 * item. Set stores the parameters and asks virtual hooks for the event id, expiration time and
 * title; the base hooks return null or empty values, so derived classes supply the real ones.
 * While subscribed to normalization ticks, RefreshOnNormalized recomputes the remaining time, and
 * once that text is empty it stops the ticks and raises OnDurationFinish. Click opens the
 * tournament selector form for sector buttons and defers to ClickListItem for list items.
 */
using System;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Gameplay.Quests;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Quests.Data;
using Assets.ViewModel.Base.Common;
using Assets.ViewModel.Common;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.Model.Common.Misc;
using DateFormatModes = Assets.ViewModel.Base.Common.Misc.DateFormatModes;

namespace Assets.ViewModel.Base.Forms.Tournaments
{
    public class GlobalEventSelectorItemContext : RefreshableContext
    {
        #region Data

        public enum UsageType
        {
            SectorButton,
            ListItem
        };
        /// <summary>
        /// Input bundle for Set; State, Discount and AdditionalParameter are not read by this base
        /// class.
        /// </summary>
        public struct Params
        {
            public QuestState State;
            public Discount Discount;
            public long EventId;
            public UsageType UsageType;
            public GlobalEventsHelper.EventType EventType;
            public int Amount;
            public int GeneralEventsAmount;
            public int CompletedGlobalEventsCount;
            public bool AdditionalParameter;
        };

        #endregion

        public readonly StringProperty DeadlineTimeText = new StringProperty();
        public readonly StringProperty Duration = new StringProperty();
        public readonly StringProperty Name = new StringProperty();
        public readonly StringProperty IconUrl = new StringProperty();
        public readonly StringProperty ButtonText = new StringProperty();
        public readonly StringProperty QuestStateText = new StringProperty();
        public readonly StringProperty ComplexityValue = new StringProperty();
        public readonly IntProperty EventTypeId = new IntProperty();
        public readonly IntProperty IconIndex = new IntProperty();
        public readonly IntProperty CollectedPoints = new IntProperty();
        public readonly IntProperty TypeId = new IntProperty();
        public readonly IntProperty StateId = new IntProperty();
        public readonly IntProperty Amount = new IntProperty();
        public readonly IntProperty CompletedGlobalEventsCount = new IntProperty();
        public readonly IntProperty ComplexityIndex = new IntProperty();
        public readonly DoubleProperty TournamentMultiplierValue = new DoubleProperty();
        public readonly BoolProperty RewardExistance = new BoolProperty();
        public readonly BoolProperty ShowIcon = new BoolProperty();
        public readonly BoolProperty IsActive = new BoolProperty();
        /// <summary>
        /// Raised when the remaining duration text turns empty during a normalization tick; it may
        /// be left null.
        /// </summary>
        public Action OnDurationFinish;

        protected UsageType TypeOfUsage;

        /// <summary>
        /// Stays -1 until GetEventId returns a value; a null id from a later Set keeps the previous
        /// id.
        /// </summary>
        protected long EventId = -1;
        private int _activeEvntsAmount;
        private int _generalEventsAmount;
        protected DateTime? ExpirationTime;

        /// <summary>
        /// Steps run in order: TypeOfUsage, the event counts and ExpirationTime must all be
        /// assigned before Duration is computed, because GetDurationTimeString and GetDurationTime
        /// read them.
        /// </summary>
        public virtual void Set(UserReadContext user, Params data)
        {
            _activeEvntsAmount = data.Amount;
            _generalEventsAmount = data.GeneralEventsAmount;
            long? eventId = GetEventId(data);

            if (eventId != null)
            {
                EventId = eventId.Value;
            }

            ExpirationTime = GetExpirationTime(user);
            CompletedGlobalEventsCount.Set(data.CompletedGlobalEventsCount);
            Amount.Set(data.Amount);
            EventTypeId.Set((int) data.EventType);
            // Assigned before GetDurationTimeString below, which picks its format from
            // TypeOfUsage.
            TypeOfUsage = data.UsageType;
            Duration.Set(GetDurationTimeString(user));
            DeadlineTimeText.Set(GetDurationTitle(user));
        }

        protected override void Subscribe(UserReadContext user)
        {
            // List items always tick; a sector button ticks only while the active event amount
            // from Set is above zero.
            if (TypeOfUsage == UsageType.ListItem || _activeEvntsAmount > 0)
            {
                Subscriber.EnableOnNormalized();
            }

        }

        protected override void RefreshOnNormalized(UserReadContext user)
        {
            OnNormalizeStart(user);
            var timeString = GetDurationTimeString(user);
            Duration.Set(timeString);
            DeadlineTimeText.Set(GetDurationTitle(user));
            OnNormalizeFinished(user);

            // A non-empty string means time remains, so the ticks continue.
            if (!string.IsNullOrEmpty(timeString))
            {
                return;
            }

            // Ticks stop before the callback runs, so OnDurationFinish is raised once for each
            // subscription.
            Subscriber.DisableOnNormalized();
            if (OnDurationFinish != null)
            {
                OnDurationFinish();
            }
        }


        protected virtual DateTime? GetExpirationTime(UserReadContext user)
        {
            return null;
        }

        protected virtual long? GetEventId(Params data)
        {
            return null;
        }

        protected string GetDurationTimeString(UserReadContext user)
        {
            TimeSpan timeSpan = GetDurationTime(user);
            // Zero or negative remaining time yields an empty string, which RefreshOnNormalized
            // treats as finished.
            if (timeSpan.TotalSeconds <= 0)
            {
                return string.Empty;
            }

            // A sector button, or exactly one general event, shows seconds, hours and minutes; a
            // list item with three general events shows days and hours.
            var mode = (TypeOfUsage == UsageType.SectorButton || _generalEventsAmount == 1)
                ? DateFormatModes.SecondsHoursMinutes : DateFormatModes.DaysHours;

            return FormatHelper.GetDateTimeString(timeSpan, mode);
        }

        protected virtual string GetDurationTitle(UserReadContext user)
        {
            return string.Empty;
        }

        protected virtual void OnNormalizeStart(UserReadContext user)
        {
            
        }

        protected virtual void OnNormalizeFinished(UserReadContext user)
        {

        }

        protected virtual TimeSpan GetDurationTime(UserReadContext user)
        {
            // Without an expiration the span is zero, so the duration text is empty.
            if (ExpirationTime == null)
            {
                return new TimeSpan();
            }

            // An expiration of 12:00 against a normalized time of 11:30 gives 30 minutes; once
            // past the expiration the span is negative.
            return ExpirationTime.Value - user.Normalization.Time;
        }

        protected virtual void ClickListItem()
        {

        }

        public void Click()
        {
            switch (TypeOfUsage)
            {
                case UsageType.SectorButton:
                    AppViewModel.Forms.Open(FormType.TournamentSelectorForm);
                    break;

                case UsageType.ListItem:
                    ClickListItem();
                    break;
            }
        }
    }
}
