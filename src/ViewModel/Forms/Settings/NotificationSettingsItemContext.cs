/*
 * Holds one notification group's mode as three mutually exclusive flags (enabled, enabled without
 * sound, disabled) plus the group's display text. Set fills the group, text and mode together, and
 * the click handlers switch only the mode. The read-only properties expose the current group and
 * mode to whatever collects these items.
 */
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Misc;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Forms.Settings
{
    public class NotificationSettingsItemContext : SimpleContext
    {
        /// <summary>
        /// Starts as the only true flag, so a fresh item shows as enabled before Set.
        /// </summary>
        public readonly BoolProperty EnabledState = new BoolProperty(true);
        public readonly BoolProperty EnabledWithoutSoundState = new BoolProperty();
        public readonly BoolProperty DisabledState = new BoolProperty();
        public readonly StringProperty Notifications = new StringProperty();
        private NotificationState _state;
        private NotificationSettingsGroup _group;

        public NotificationState NotificationState
        {
            get { return _state; }
        }

        public NotificationSettingsGroup Group
        {
            get { return _group; }
        }

        /// <summary>
        /// The group is stored as given and only exposed through Group; it does not affect the
        /// flags.
        /// </summary>
        public void Set(NotificationSettingsGroup group, string notifications, NotificationState state)
        {
            _group = group;
            Notifications.Set(notifications);
            SetNotificationState(state);
        }

        public void OnEnabledClick()
        {
            SetNotificationState(NotificationState.Enabled);
        }

        public void OnEnabledWithoutSoundClick()
        {
            SetNotificationState(NotificationState.EnabledWithoutSound);
        }

        public void OnDisabledClick()
        {
            SetNotificationState(NotificationState.Disabled);
        }

        /// <summary>
        /// Stores the mode first, then sets exactly one flag true. A value outside the three cases
        /// changes _state but leaves the flags as they were.
        /// </summary>
        private void SetNotificationState(NotificationState state)
        {
            _state = state;
            switch (state)
            {
                case NotificationState.Enabled:
                    EnabledState.Set(true);
                    EnabledWithoutSoundState.Set(false);
                    DisabledState.Set(false);
                    break;
                case NotificationState.EnabledWithoutSound:
                    EnabledState.Set(false);
                    EnabledWithoutSoundState.Set(true);
                    DisabledState.Set(false);
                    break;
                case NotificationState.Disabled:
                    EnabledState.Set(false);
                    EnabledWithoutSoundState.Set(false);
                    DisabledState.Set(true);
                    break;
            }
        }
    }
}
