/*
 * Base for main-scene buttons that exposes bindable properties. Subclasses override GetVisibility,
 * GetTimerText, Set and OnClick. Set writes visibility before the timer text, so a subclass that
 * caches state in GetVisibility has it ready for GetTimerText. After subscription, each normalized
 * tick refreshes only the timer text.
 */
using System;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;

namespace Assets.ViewModel.Base.Controls.MainScene.Buttons
{
    public abstract class MainUiButtonContext : RefreshableContext
    {
        public readonly StringProperty TimerText = new StringProperty();

        public readonly StringProperty Title = new StringProperty();

        public readonly IntProperty IconIndex = new IntProperty();

        public readonly IntProperty Amount = new IntProperty();

        public readonly BoolProperty CompletedIconVisibility = new BoolProperty();

        public readonly BoolProperty IsVisible = new BoolProperty();

        protected MainUiButtonContext()
        {
        }

        public virtual void Set(UserReadContext user)
        {
            IsVisible.Set(GetVisibility(user));
            TimerText.Set(GetTimerText(user));
        }

        protected override void Subscribe(UserReadContext user)
        {
            // Ticks are enabled only when the button is visible or has a timer. A hidden button
            // with no timer never refreshes on ticks.
            if (GetVisibility(user) || !string.IsNullOrEmpty(GetTimerText(user)))
            {
                Subscriber.EnableOnNormalized();
            }
        }

        protected override void RefreshOnNormalized(UserReadContext user)
        {
            TimerText.Set(GetTimerText(user));
        }

        protected virtual bool GetVisibility(UserReadContext user)
        {
            return true;
        }

        /// <summary>
        /// Null or one second or less gives an empty string. For example, 0.5 s returns "", so an
        /// expired timer shows nothing.
        /// </summary>
        protected static string GetTime(TimeSpan? time)
        {
            return time != null && time.Value.TotalSeconds > 1.0
                ? FormatHelper.GetDateTimeString(time.Value, DateFormatModes.Short, false, false, false, true)
                : string.Empty;
        }

        protected virtual string GetTimerText(UserReadContext user)
        {
            return string.Empty;
        }

        public virtual void OnClick()
        {
        }
    }
}
