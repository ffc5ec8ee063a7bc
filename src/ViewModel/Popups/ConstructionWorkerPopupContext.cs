/*
 * Counts down to a deadline taken from State and offers to open the aggressive pack form. Set
 * copies the deadline and shows the first value. RefreshOnNormalized recomputes the remaining time
 * against server UTC on every normalized tick.
 */
using System;
using Assets.Model;
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Quests.Data;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Forms.AggressivePackItems;

namespace Assets.ViewModel.Popups
{
    public class ConstructionWorkerPopupContext : PopupContextRefreshable<ConstructionWorkerPopupContext.State>
    {
        public class State
        {
            public DateTime TimeDeadLine;
            public UserRef<QuestState> AggressivePackState;
        }

        public readonly StringProperty Time = new StringProperty();

        /// <summary>
        /// The copy of the deadline lets each tick compute the countdown without reading
        /// CurrentState.
        /// </summary>
        private DateTime _timeDeadLine;

        protected override void RefreshOnNormalized(UserReadContext user)
        {
            // This is deadline minus server UTC now. After the deadline has passed the span is
            // negative and is still handed to the formatter.
            var timeSpan = _timeDeadLine - AppModel.ServerTime.UtcNow;

            Time.Set(DateFormatHelper.GetDateTimeString(timeSpan, DateFormatModes.Short));
        }

        protected override void Set()
        {
            _timeDeadLine = CurrentState.TimeDeadLine;

            var timeSpan = _timeDeadLine - AppModel.ServerTime.UtcNow;

            Time.Set(DateFormatHelper.GetDateTimeString(timeSpan, DateFormatModes.Short));
        }

        public void OpenAggressivePack()
        {
            Close();
            // The popup is closed before the form opens with its back button enabled.
            AppViewModel.Forms.Open(FormType.AggressivePackItemsForm, new AggressivePackFormContext.State { ShowBackButton = true});
        }
    }
}
