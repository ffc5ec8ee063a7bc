/*
 * Backs the options tab of the settings form, which holds music and sound switches, animation and
 * HD switches, a language list and per-group notification states. Set reads the user's settings
 * into these children. On its first call it also builds the language and notification lists and
 * subscribes handlers to the switches. Music and sound changes are written to the user at once.
 * Language, animation and HD changes ask for confirmation: OK restarts the app, and Cancel puts
 * the control back. Notification states are only sent when OnSave runs.
 */
using System;
using System.Collections.Generic;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.Model.Gameplay.Login;
using Assets.Model.Gameplay.Misc;
using Assets.Model.Gameplay.Users;
using Assets.Model.Network.GameServer;
using Assets.ViewModel.Common;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Forms.AllianceSettings;
using Assets.ViewModel.Popups;
using UnityEngine;

namespace Assets.ViewModel.Forms.Settings
{
    public class OptionsContext : SimpleContext
    {
        #region Constants 

        /// <summary>
        /// These hold the values in effect when Set last ran. The handlers compare the switches
        /// against them to tell a real change from a control being set back, and the Refresh
        /// methods use them to restore the switches.
        /// </summary>
        private AllianceLanguage _currentLanguage;
        private bool _currentAnimationEnableState;
        private bool _currentHDState;
        #endregion

        #region Properties

        public readonly SwitchButtonContext MusicOn = new SwitchButtonContext();
        public readonly SwitchButtonContext SoundOn = new SwitchButtonContext();
        public readonly SwitchButtonContext AnimationOn = new SwitchButtonContext();
        public readonly SwitchButtonContext HDMode = new SwitchButtonContext();
        public readonly BoolProperty HDModeIsSupported = new BoolProperty();
        public readonly BoolProperty AnimationIsSupported = new BoolProperty();

        public readonly Collection<LanguageListItemContext> Languages = new Collection<LanguageListItemContext>();

        public readonly Collection<NotificationSettingsItemContext> Notifications = new Collection<NotificationSettingsItemContext>();

        /// <summary>
        /// True until the first Set call has built the lists and subscribed the handlers; later
        /// calls skip that part, so the handlers are not added twice.
        /// </summary>
        private bool _isInit = true;
        #endregion

        #region Implementation 

        public OptionsContext()
        { }

        /// <summary>
        /// The cached values are read before the Refresh calls because those calls use them to set
        /// the animation and HD switches. Returns this so the call can be chained.
        /// </summary>
        public OptionsContext Set(UserReadContext user)
        {
            _currentLanguage = user.GameSettings.LocaleName.GetLanguage();
            _currentAnimationEnableState = AppModel.Settings.AnimationEnabled == SettingState.Enabled;
            _currentHDState = AppViewModel.IsHdModeEnabled;

            MusicOn.Set(user.GameSettings.MusicEnabled);
            SoundOn.Set(user.GameSettings.SoundsEnabled);

            RefreshAnimationState();
            RefreshHdModeState();

            if (_isInit)
            {
                var languages = new List<LanguageListItemContext>();
                // Adds one item per enum value in declaration order, marked selected when it
                // matches the user's current language. Each click goes to LanguageChanged.
                foreach (AllianceLanguage language in Enum.GetValues(typeof (AllianceLanguage)))
                {
                    // None and Unspecified name no language, so neither appears as a choice.
                    if (language == AllianceLanguage.None || language == AllianceLanguage.Unspecified)
                        continue;

                    var languageItemContext = new LanguageListItemContext();
                    languageItemContext.Set(language, LanguageSpriteHelper.CountriesSprites[language],
                        language == _currentLanguage);
                    languageItemContext.OnItemClick += LanguageChanged;
                    languages.Add(languageItemContext);
                }
                Languages.Set(languages);

                var notifications = new List<NotificationSettingsItemContext>();
                // Adds one row per NotificationSettingsGroup value, with a localized group name
                // and the state the user has for that group.
                foreach (NotificationSettingsGroup v in Enum.GetValues(typeof (NotificationSettingsGroup)))
                {
                    var notificationItemContext = new NotificationSettingsItemContext();
                    var groupName = Localizer.Instance.Localize(user.Notifications.GetNotificationGroupName(v));
                    notificationItemContext.Set(v, groupName, user.Notifications.GetStateForGroup(user, v));
                    notifications.Add(notificationItemContext);
                }
                Notifications.Set(notifications);

                MusicOn.IsOn.OnChange += MusicStateChanged;
                SoundOn.IsOn.OnChange += SoundStateChanged;
                AnimationOn.IsOn.OnChange += AnimationStateChanged;
                HDMode.IsOn.OnChange += HdModeChanged;

                // A change in HD support runs the same check as flipping the HD switch.
                HDModeIsSupported.OnChange += HdModeChanged;

                _isInit = false;
            }
            else
            {
                // Later calls only re-mark the selected language; the notification rows keep the
                // states read on the first call.
                foreach (var lang in Languages)
                {
                    lang.ItemSelected.Set(_currentLanguage == lang.LanguageValue);
                }
            }
            
            return this;
        }

        /// <summary>
        /// Runs when the HD switch or its support flag changes. If the switch differs from the
        /// cached state, it asks to restart: OK stores the new setting and restarts, and Cancel
        /// puts the switch back. If the switch matches the cached state, the switch and support
        /// flag are re-read.
        /// </summary>
        private void HdModeChanged()
        {
            if (_currentHDState != HDMode.IsOn)
            {
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("popup-options-hdModeRebootConfirmation"),
                        DialogResult.Ok | DialogResult.Cancel, true,
                        result =>
                        {
                            if (result == DialogResult.Ok)
                            {
                                AppModel.Settings.HdModeEnabled = HDMode.IsOn ? SettingState.Enabled : SettingState.Disabled;
                                AppViewModel.Restart();
                            }
                            else
                            {
                                RefreshHdModeState();
                            }
                        });
            }
            else
            {
                RefreshHdModeState();
            }
        }

        /// <summary>
        /// Removes the handlers added by the first Set call and clears each language item's click
        /// handler.
        /// </summary>
        protected void OnDestroy()
        {
            MusicOn.IsOn.OnChange -= MusicStateChanged;
            SoundOn.IsOn.OnChange -= SoundStateChanged;
            AnimationOn.IsOn.OnChange -= AnimationStateChanged;
            HDMode.IsOn.OnChange -= HdModeChanged;
            HDModeIsSupported.OnChange -= HdModeChanged;

            foreach (var lang in Languages)
            {
                lang.OnItemClick = null;
            }
        }

        /// <summary>
        /// The clicked item is marked before the dialog opens, so the list shows the choice while
        /// the user decides; Cancel marks the current language again.
        /// </summary>
        private void LanguageChanged(AllianceLanguage newLanguage)
        {
            RefreshLanguageState(newLanguage);

            if (_currentLanguage != newLanguage)
            {
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("popup-options-languageRebootConfirmation"), 
                    DialogResult.Ok | DialogResult.Cancel, true,
                    result =>
                    {
                        if (result == DialogResult.Ok)
                        {
                            var locale = newLanguage.GetLocale();
                            // When GetLocale returns null, nothing is sent and no restart happens.
                            if (locale != null)
                            {
                                AppViewModel.MainScene.ShowWaitingView();
                                // The waiting view covers the wait for the server, and the restart
                                // only happens if the command succeeds.
                                new SetUserLocaleCmd(locale).IfOk(cmd =>
                                {
                                    AppViewModel.Restart();
                                }).Execute();
                            }
                        }
                        else
                        {
                            RefreshLanguageState(_currentLanguage);
                        }
                    });
            }
        }

        /// <summary>
        /// Follows the same pattern as HdModeChanged for the animation switch: a change from the
        /// cached state needs a confirmed restart to take effect.
        /// </summary>
        private void AnimationStateChanged()
        {
            if (_currentAnimationEnableState != AnimationOn.IsOn)
            {
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("popup-options-animationRebootConfirmation"), DialogResult.Ok | DialogResult.Cancel, true,
                    result =>
                    {
                        if (result == DialogResult.Ok)
                        {
                            AppModel.Settings.AnimationEnabled = AnimationOn.IsOn ? SettingState.Enabled : SettingState.Disabled;
                            AppViewModel.Restart();
                        }
                        else
                        {
                            RefreshAnimationState();
                        }
                    });
            }
            else
            {
                RefreshAnimationState();
            }
        }

        private void RefreshLanguageState(AllianceLanguage newLanguage)
        {
           
            foreach (var lang in Languages)
            {
                lang.ItemSelected.Set(lang.LanguageValue == newLanguage);
            }
        }

        /// <summary>
        /// The switch shows on only if the app reports HD on and the cached state is on. For
        /// example, with HD enabled but _currentHDState false, it shows off.
        /// </summary>
        private void RefreshHdModeState()
        {
            HDModeIsSupported.Set(AppViewModel.IsHdModeSwitchable);
            HDMode.Set(AppViewModel.IsHdModeEnabled && _currentHDState);
        }
        /// <summary>
        /// When animation is blocked, the switch is shown off and marked unsupported, whatever the
        /// cached state.
        /// </summary>
        private void RefreshAnimationState()
        {
            AnimationIsSupported.Set(!AppModel.Settings.AnimationBlocked);
            AnimationOn.Set(!AppModel.Settings.AnimationBlocked && _currentAnimationEnableState);
        }

        /// <summary>
        /// Sound and music changes are written to the user's game settings at once, inside the edit
        /// context's using block, with no confirmation or restart.
        /// </summary>
        private void SoundStateChanged()
        {
            using (var user = AppModel.EditUserOrUseCurrent())
            {
                user.GameSettings.SoundsEnabled = SoundOn.IsOn;
            }
        }

        private void MusicStateChanged()
        {
            using (var user = AppModel.EditUserOrUseCurrent())
            {
                user.GameSettings.MusicEnabled = MusicOn.IsOn;
            }
        }

        /// <summary>
        /// Expands each group row to the notification types it contains and gives every type the
        /// row's state. It then sends them all in one command and shows a message when that
        /// succeeds.
        /// </summary>
        public void OnSave()
        {
            var newNotificationState = new Dictionary<NotificationTypeId, NotificationState>();
            using (var user = AppModel.ReadUser())
            {
                foreach (var notification in Notifications)
                {
                    var notifications = user.Notifications.GetTypesInGroup(notification.Group);
                    foreach (var item in notifications)
                    {
                        // Dictionary.Add throws on a repeated key, so each type must fall in only
                        // one group.
                        newNotificationState.Add(item, notification.NotificationState);
                    }
                }
            }

            new SetNotificationSettingsCmd(newNotificationState).IfOk(cmd =>
            {
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("ui-notification-notificationSettingsSaved")
                        , DialogResult.Ok, false);
            }).Execute();

        }


    }
    #endregion
}
