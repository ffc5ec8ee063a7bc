/*
 * Drives the session chest icon on the main scene, showing a countdown to the next chest and a
 * reward state once it reaches zero. The context is marked dirty on chest changes and on changes
 * of the main scene's SectorActive, which OnEnabled and OnDisabled hook and unhook in pairs.
 * Normalized updates are enabled only while the sector is active.
 */
using Assets.Model.Base;
using Assets.Model;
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

namespace Assets.ViewModel.Base.Controls.MainScene.Sector
{
    public class SessionChestLoyaltyIconContext : RefreshableContext
    {
        public enum SessionChestState
        {
            /// <summary>
            /// None is -1, so Waiting is 0 and RewardAvailable is 1.
            /// </summary>
            None = -1,
            Waiting,
            RewardAvailable
        }

        public readonly BoolProperty IsAvaliable = new BoolProperty();
        public readonly BoolProperty TimerVisible = new BoolProperty();
        public readonly StringProperty TimerValue = new StringProperty();
        public readonly Property<SessionChestState> State = new Property<SessionChestState>();

        protected override void OnEnabled()
        {
            var mainScene = AppViewModel.MainScene.TryGetContext();
            if (mainScene != null)
                mainScene.SectorActive.OnChange += MarkAsDirty;
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.SessionChest.ChestChanged);
        }

        protected override void OnDisabled()
        {
            var mainScene = AppViewModel.MainScene.TryGetContext();
            if (mainScene != null)
                mainScene.SectorActive.OnChange -= MarkAsDirty;
        }

        protected override void Refresh(UserReadContext user)
        {
            // Without the feature or chest data, Refresh returns before any property is touched.
            if (!AppModel.Settings.Features.SessionChestEnabled || !user.SessionChest.HasData)
                return;

            IsAvaliable.Set(true);

            if (!AppModel.Settings.Features.SessionChestEnabled || !AppViewModel.MainScene.Context.SectorActive)
            {
                Subscriber.DisableOnNormalized();
                State.Set(SessionChestState.None);
                return;
            }

            Subscriber.EnableOnNormalized(user);

            // Remaining time is measured against the normalized time. For example, a finish at
            // 10:00:30 against a normalized time of 10:00:00 leaves 30 seconds, giving Waiting
            // with the timer shown. Zero or less gives RewardAvailable with an empty, hidden
            // timer.
            var time = user.SessionChest.NextChestFinishTime - user.Normalization.Time;
            var canObtain = time.TotalSeconds <= 0;

            TimerValue.Set(canObtain ? string.Empty : FormatHelper.GetDateTimeString(time, DateFormatModes.ThreeValues));
            TimerVisible.Set(!canObtain);

            State.Set(canObtain ? SessionChestState.RewardAvailable : SessionChestState.Waiting);
        }

        public void OnClick()
        {
            AppViewModel.Popups.Open(PopupType.SessionChestLoyaltyPopup);
        }
    }
}
