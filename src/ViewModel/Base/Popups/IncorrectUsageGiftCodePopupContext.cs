/*
 * Popup that tells the user how long until a gift code may be entered again, and closes itself
 * once that wait is over. The remaining time is `Gifts.BlockedTo` minus the server's UTC now. It
 * is recomputed when the popup initializes and on every normalized refresh, which the subscription
 * turns on. `State` only carries the `Deadline` required by `IDeadlineState`.
 */
using System;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Common.Navigation;

namespace Assets.ViewModel.Base.Popups
{
    public class IncorrectUsageGiftCodePopupContext : CloseByTimerPopupContextRefreshable<IncorrectUsageGiftCodePopupContext.State>
    {
        public readonly StringProperty TimeToNextTry = new StringProperty();

        public IncorrectUsageGiftCodePopupContext()
        {
        }

        protected override void Initialize(UserReadContext user)
        {
            SetTime(user);
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.EnableOnNormalized();
        }

        protected override void RefreshOnNormalized(UserReadContext user)
        {
            SetTime(user);
        }

        public override void ClosePopup()
        {
            Close(true);
        }

        public void SetTime(UserReadContext user)
        {
            // With no `BlockedTo` the result is null. Otherwise it is the difference, e.g.
            // `BlockedTo` 10:30 and server time 10:00 gives 30 minutes, shown without seconds.
            var remainingTime = user.Gifts.BlockedTo == null ? (TimeSpan?)null : user.Gifts.BlockedTo.Value - AppModel.ServerTime.UtcNow;

            // A missing block or one that has already expired (zero or negative seconds) closes
            // the popup instead of showing a time.
            if (remainingTime == null || remainingTime.Value.TotalSeconds <= 0)
            {
                ClosePopup();
                return;
            }

            TimeToNextTry.Set(FormatHelper.GetDateTimeString(remainingTime.Value, DateFormatModes.WithoutSeconds, false, false, false, false));

        }

        public class State : IDeadlineState
        {
            public DateTime? Deadline { get; set; }
        }
    }
}
