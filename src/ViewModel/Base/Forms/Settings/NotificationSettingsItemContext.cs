/*
 * One notification group row with three radio-style flags. Set copies the group and its
 * notification text from the State and applies its state. The three click handlers go through the
 * same SetNotificationState, which records the value and sets exactly one of the three flags for
 * each value the switch handles. This class only holds the chosen value in NotificationState and
 * does not store it anywhere else.
 */
using Assets.Model.Base.Gameplay.Misc;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Forms.Settings
{
    public class NotificationSettingsItemContext : SimpleContext, ISettableContext<NotificationSettingsItemContext.State>
    {
        #region State
        /// <summary>
        /// Input bundle for Set: the group, the notification text to display and the initial state.
        /// </summary>
        public class State
        {
            public NotificationSettingsGroup Group;
            public string Notifications;
            public NotificationState NotifState;
        }
        #endregion


        #region Properties
        public NotificationSettingsGroup Group { get; private set; }
        public NotificationState NotificationState { get; private set; }
        #endregion


        #region Fields
        /// <summary>
        /// Starts true, so before the first Set the row shows Enabled.
        /// </summary>
        public readonly BoolProperty EnabledState = new BoolProperty(true);
        public readonly BoolProperty EnabledWithoutSoundState = new BoolProperty();
        public readonly BoolProperty DisabledState = new BoolProperty();
        public readonly StringProperty Notifications = new StringProperty();  
        #endregion


        #region User actions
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
        #endregion


        #region Setup methods
        public void Set(State state)
        {
            Group = state.Group;
            Notifications.Set(state.Notifications);

            SetNotificationState(state.NotifState);
        }

        /// <summary>
        /// NotificationState is assigned before the switch, so a value that matches no case is
        /// still recorded while the three flags keep their previous values.
        /// </summary>
        private void SetNotificationState(NotificationState state)
        {
            NotificationState = state;
            // Each case writes all three flags, so switching from Enabled to Disabled clears
            // Enabled and sets Disabled, leaving false, false, true.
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
        #endregion
    }
}
