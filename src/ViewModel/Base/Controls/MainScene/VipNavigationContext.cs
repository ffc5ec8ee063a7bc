/*
 * Backs the VIP button of the main scene: level, whether VIP is active, and the remaining active
 * time. Initialize sets IsAvaliable only when the VIP feature is enabled, and every later method
 * returns early while it is false. Subscribe and Refresh turn on normalized updates while an
 * active state exists. RefreshOnNormalized counts down to the state's end and switches those
 * updates off once it passes.
 */
using System;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Vip;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Common.Navigation;
using Assets.ViewModel.Forms.VipStatus;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;

namespace Assets.ViewModel.Base.Controls.MainScene
{
    public class VipNavigationContext : RefreshableContext
    {
        public readonly BoolProperty IsAvaliable = new BoolProperty();

        public readonly BoolProperty IsEnabled = new BoolProperty();
        public readonly BoolProperty IsLevelVisible = new BoolProperty();

        public readonly IntProperty Level = new IntProperty();
        public readonly StringProperty ActivationTime = new StringProperty();

        protected override void Initialize(UserReadContext user)
        {
            if (!VipWrapper.VipFeatureEnabled(user))
                return;

            IsAvaliable.Set(true);
            // At level zero the level stays hidden, although the number itself is still stored.
            IsLevelVisible.Set(user.Vip.VipLevel > 0);
            Level.Set(user.Vip.VipLevel);
            IsEnabled.Set(user.Vip.ActiveState != null);
        }

        protected override void Subscribe(UserReadContext user)
        {
            if (!IsAvaliable)
                return;

            Subscriber.Enable(user.Vip.VipActiveStateChanged);
            Subscriber.Enable(user.Vip.VipLevelChanged);

            if (IsEnabled)
                Subscriber.EnableOnNormalized();

        }

        protected override void Refresh(UserReadContext user)
        {
            if (!IsAvaliable)
                return;

            Level.Set(user.Vip.VipLevel);
            IsLevelVisible.Set(user.Vip.VipLevel > 0);
            IsEnabled.Set(user.Vip.ActiveState != null);
            // Enabling normalized updates here covers a VIP state that became active after
            // Subscribe ran.
            if (IsEnabled.Value)
                Subscriber.EnableOnNormalized();
        }

        /// <summary>
        /// Derived contexts may override the countdown format.
        /// </summary>
        protected virtual string GetDateString(TimeSpan timeLeft)
        {
            return FormatHelper.GetDateTimeString(timeLeft, DateFormatModes.ThreeValues, false, false, true, true);
        }

        protected override void RefreshOnNormalized(UserReadContext user)
        {
            if (!IsAvaliable)
                return;

            if (VipWrapper.VipFeatureEnabled(user) && user.Vip.ActiveState != null)
            {
                // Uses server time: an end at 12:00:00 with server time 11:58:30 leaves 90
                // seconds, and the text is updated.
                var timeLeft = user.Vip.ActiveState.EndTime - AppModel.ServerTime.UtcNow;

                if (timeLeft.TotalSeconds > 0)
                {
                    ActivationTime.Set(GetDateString(timeLeft));
                    return;
                }
            }

            // Reached when the feature is off, no state is active or the time has run out. The
            // flag is cleared, and normalized updates stop until Refresh turns them on again.
            IsEnabled.Set(false);
            Subscriber.DisableOnNormalized();
        }

        public void OnVipButtonClick()
        {
            var vipEnabled = false;
            // The read context is disposed before the form opens.
            using (var user = AppModel.ReadUser())
                vipEnabled = VipWrapper.VipFeatureEnabled(user);

            if (vipEnabled)
                AppViewModel.Forms.Open(FormType.VipStatusForm, new VipStatusContext.State());
        }
    }
}
