/*
 * Gift-code entry. IsAvailable is true once the user's gift block time has passed; it is checked
 * at initialization and on each normalized refresh. Applying an empty code shows an alert and
 * watches the code text until it becomes non-empty, then hides the alert and stops watching. A
 * non-empty code is sent with GiftApplyCodeCmd, and on success the newest opened dynamic-gift
 * quest state is shown in the reward popup.
 */
using System.Linq;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Gifts;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Quests.Data;
using Assets.ViewModel.Base.Common;
using Assets.ViewModel.Common;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Popups;
using Assets.ViewModel.Popups;

namespace Assets.ViewModel.Base.Forms.Settings
{
    public class GiftCodeContext : RefreshableContext
    {
        public readonly BoolProperty IsAvailable = new BoolProperty();
        public readonly StringProperty GiftCode = new StringProperty();
        public readonly BoolProperty ShowAlert = new BoolProperty();

        public GiftCodeContext() { }

        protected override void Initialize(UserReadContext user)
        {
            CheckIsAvailable(user);
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.EnableOnNormalized();
        }

        protected override void RefreshOnNormalized(UserReadContext user)
        {
            CheckIsAvailable(user);
        }

        public void OnApplyClick()
        {
            if (string.IsNullOrEmpty(GiftCode))
            {
                ShowAlert.Set(true);
                // CheckIsCodeEmpty removes this handler once text appears.
                GiftCode.OnChange += CheckIsCodeEmpty;
                return;
            }

            GiftApplyCodeCmd cmd = new GiftApplyCodeCmd(GiftCode);
            cmd.IfOk(cmd1 =>
            {
                using (var user = AppModel.ReadUser())
                {
                    // LastOrDefault takes the last opened state that is a dynamic gift; if there
                    // is none, no popup is shown.
                    var questState = user.Quests.OpenedStates.LastOrDefault(s => user.Quests.IsDynamicGift(s));
                    if(questState == null)
                        return;

                    AppViewModel.Popups.Open(PopupType.GiftReward, new GiftRewardPopupContext.State { QuestState = questState });
                }
            }).Execute();
        }

        private void CheckIsAvailable(UserReadContext user)
        {
                // A null BlockedTo means no block. Otherwise the remaining time is compared with
                // zero: a block 30 seconds ahead gives 30 seconds and unavailable, while a block
                // that has passed gives a negative or zero time and available.
                var timeSpan = user.Gifts.BlockedTo != null
                    ? user.Gifts.BlockedTo - AppModel.ServerTime.UtcNow
                    : null;

                IsAvailable.Set(!timeSpan.HasValue || timeSpan.Value.TotalSeconds <= 0);
        }

        private void CheckIsCodeEmpty()
        {
            if (!string.IsNullOrEmpty(GiftCode))
            {
                ShowAlert.Set(false);
                // Unsubscribing here means the handler runs only until the code first becomes
                // non-empty.
                GiftCode.OnChange -= CheckIsCodeEmpty;
            }
        }
    }
}
