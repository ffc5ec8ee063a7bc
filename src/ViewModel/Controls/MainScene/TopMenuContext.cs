/*
 * Feeds the top menu with the current user's note, quest info, and the VIP level, active flag and
 * remaining time. Initialize seeds the VIP values, and Subscribe hooks the VIP change events plus,
 * while VIP is active, the normalized tick. Refresh tracks level changes and starts the tick when
 * VIP turns active. RefreshOnNormalized writes the countdown text, and once time runs out it
 * clears the active flag and stops the tick. An uninitialized wizard's OnInitialized marks the
 * context dirty once so that the level check runs again.
 */
using Assets.Model;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Vip;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Common.Navigation;
using Assets.ViewModel.Base;

namespace Assets.ViewModel.Controls.MainScene
{
    public class TopMenuContext : RefreshableContext
    {
        private bool _openedVipLevelPopupAfterSignIn;
        public readonly UserNoteContext CurrentUserInfo = new UserNoteContext();
        public readonly MainSceneQuestsContext QuestsInfo = new MainSceneQuestsContext();

        public readonly IntProperty VipLevel = new IntProperty();
        public readonly StringProperty VipActivationTime = new StringProperty();
        public readonly BoolProperty VipLevelShow = new BoolProperty();
        public readonly BoolProperty VipActive = new BoolProperty();

        protected override void Initialize(UserReadContext user)
        {
            CurrentUserInfo.Set(AppModel.UserId);

            // With the VIP feature off, the VIP properties are left untouched here and in Refresh.
            if (!VipWrapper.VipFeatureEnabled(user)) return;
            VipLevelShow.Set(user.Vip.VipLevel > 0);
            VipLevel.Set(user.Vip.VipLevel);
            VipActive.Set(user.Vip.ActiveState != null);
        }

        protected override void Subscribe(UserReadContext user)
        {
            if (!VipWrapper.VipFeatureEnabled(user)) return;

            if (VipActive.Value)
                Subscriber.EnableOnNormalized();

            Subscriber.Enable(user.Vip.VipActiveStateChanged);
            Subscriber.Enable(user.Vip.VipLevelChanged);

            // Refresh's level check depends on wizard state, so a later initialization must cause
            // another refresh.
            if (!AppViewModel.MainScene.Context.Wizard.Initialized)
                AppViewModel.MainScene.Context.Wizard.OnInitialized += WizardOnInitialized;
        }

        protected override void OnDisabled()
        {
            // Removing a handler that is not attached has no effect on a C# event.
            AppViewModel.MainScene.Context.Wizard.OnInitialized -= WizardOnInitialized;
        }

        protected override void Refresh(UserReadContext user)
        {
            if (!VipWrapper.VipFeatureEnabled(user)) return;

            // The popup (opened by MainSceneVipContext with the level's info) is due either when
            // the level changed or once after a sign-in level-up. The flag stops the sign-in case
            // from opening it again on every refresh.
            if (VipLevel.Set(user.Vip.VipLevel) || user.Vip.LevelUpOnSignIn && !_openedVipLevelPopupAfterSignIn)
            {
                var wizardInitialized = AppViewModel.MainScene.Context.Wizard.Initialized;
                var shownWizard = AppViewModel.MainScene.Context.Wizard.CheckIfWizardIsShown();
                // An active wizard blocks only at level 1; for example, level 1 with an active
                // wizard leaves the flag false, so the sign-in case is checked again later.
                var activeWizard = AppViewModel.MainScene.Context.Wizard.HasAnActiveWizard && user.Vip.VipLevel == 1;

                if (wizardInitialized && !shownWizard && !activeWizard)
                {
                    _openedVipLevelPopupAfterSignIn = user.Vip.LevelUpOnSignIn;
                }

                // VipLevelShow is only ever turned on here.
                if (!VipLevelShow.Value)
                    VipLevelShow.Set(user.Vip.VipLevel > 0);
            }

            // Comparing with the old value enables the tick only on a change from inactive to
            // active.
            var wasActive = VipActive.Value;
            VipActive.Set(user.Vip.ActiveState != null);
            if (!wasActive && VipActive.Value)
                Subscriber.EnableOnNormalized();
        }

        protected override void RefreshOnNormalized(UserReadContext user)
        {
            if (VipWrapper.VipFeatureEnabled(user) && user.Vip.ActiveState != null)
            {
                // Remaining time is end time minus server time; an end of 10:30 with now at 10:00
                // gives 30 minutes, shown in the short format.
                var leftTime = user.Vip.ActiveState.EndTime - AppModel.ServerTime.UtcNow;
                if (leftTime.TotalSeconds > 0)
                {
                    var timeText = Model.Common.Misc.DateFormatHelper.GetDateTimeString(leftTime, Model.Common.Misc.DateFormatModes.Short, false, false);
                    VipActivationTime.Set(timeText);
                    return;
                }
            }

            // Reached when the feature is off, there is no active state, or no time is left;
            // Refresh enables the tick again if VIP turns active later.
            VipActive.Set(false);
            Subscriber.DisableOnNormalized();
        }

        private void WizardOnInitialized()
        {
            AppViewModel.MainScene.Context.Wizard.OnInitialized -= WizardOnInitialized;
            MarkAsDirty();
        }

        public void OnBankButtonClick()
        {
            AppViewModel.Forms.Open(FormType.BankForm);
        }

        public void OnVipButtonClick()
        {
            var vipFeatureEnabled = false;
            // The read context is disposed before the form opens.
            using (var user = AppModel.ReadUser())
                vipFeatureEnabled = VipWrapper.VipFeatureEnabled(user);

            if (vipFeatureEnabled)
                AppViewModel.Forms.Open(FormType.VipStatusForm);
        }
    }
}
