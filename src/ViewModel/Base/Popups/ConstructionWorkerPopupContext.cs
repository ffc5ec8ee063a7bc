using Assets.Model;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Quests.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Base.Forms.AggressivePackItems;
using System;
using static Assets.Model.AppModel;

namespace Assets.ViewModel.Base.Popups
{
    public class ConstructionWorkerPopupContext : PopupContextRefreshable<ConstructionWorkerPopupContext.State>
    {
        DateTime _timeDeadLine;

        public readonly StringProperty Time = new StringProperty();

        /// <summary>
        /// The countdown is recomputed on each normalized refresh from the deadline and server
        /// time. After the deadline the span is negative.
        /// </summary>
        protected override void RefreshOnNormalized(Model.Gameplay.UserReadContext user)
        {
            var timeDiffernce = _timeDeadLine - ServerTime.UtcNow;
            Time.Set(FormatHelper.GetDateTimeString(timeDiffernce, DateFormatModes.Short, false));
        }

        protected override void Set()
        {
            base.Set();
            // The deadline is copied here so that later refreshes do not depend on CurrentState.
            _timeDeadLine = CurrentState.TimeDeadLine;
            var timeDiffernce = _timeDeadLine - ServerTime.UtcNow;
            
            Time.Set(FormatHelper.GetDateTimeString(timeDiffernce, DateFormatModes.Short, false));
        }

        public void OpenAggressivePack()
        {
            // This closes without the default close handling and then opens the pack form with a
            // back button.
            Close(false);
            AppViewModel.Forms.Open(FormType.AggressivePackForm, new AggressivePackFormContext.State
            {
                ShowBackButton = true
            });
        }
        public class State
        {
            public DateTime TimeDeadLine;
            public UserRef<QuestState> AggressivePackState;
        }
    }
}
