/*
 * Reacts to level changes and scene loads while on a main scene. It reports the level to
 * advertising, logs level gains to Facebook tracking, shows the level-up popup and, from level 3,
 * enables and logs into Game Center. The popup callback opens the aggressive pack form at level
 * 10, or else a Google Play alert at level 3. After the popup opens, OldLevel is set to the
 * current level so the same gain is not shown again.
 */
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Forms.AggressivePackItems;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Controls.MainScene
{
    public class LevelUpManagerContext : RefreshableContext
    {
        private const int AggressivePackAppearanceLevel = 10;
        private const int GooglePlayAppearanceLevel = 3;

        public LevelUpManagerContext()
        {
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Experience.OnLevelChanged);
            // The scene handler is removed in OnDisabled. Without that, a disabled context would
            // keep being marked dirty on every scene load.
            AppViewModel.OnSceneLoaded += OnLoad;
        }

        protected override void OnDisabled()
        {
            base.OnDisabled();
            AppViewModel.OnSceneLoaded -= OnLoad;
        }

        private void OnLoad()
        {
            MarkAsDirty();
        }

        protected override void Refresh(UserReadContext user)
        {
            // On other scenes nothing happens. The scene-loaded hook marks the context dirty so
            // Refresh runs again once a main scene loads.
            if (AppViewModel.CurrentScene != SceneId.Main && AppViewModel.CurrentScene != SceneId.MainSync)
                return;

            Model.AppModel.Advertising.TryReportReachesLevel(user.Experience.Level);

            if (user.Experience.OldLevel != null)
            {
                if (user.Experience.OldLevel != null && (user.Experience.Level > user.Experience.OldLevel.Value))
                    Model.AppModel.Social.Facebook.TrackingManager.LogLevelAchieved(user.Experience.Level, user.RawSocialData.SocialId);
            }

            TryShowLevelUpPopup(user);
            // Runs on every refresh, so from level 3 on it retries login whenever the user is not
            // authenticated.
            TryLoginToGameCenter(user);
        }

        private void TryLoginToGameCenter(UserReadContext user)
        {
            if (user.Experience.Level < GooglePlayAppearanceLevel)
                return;

            Model.AppModel.Social.GameCenter.IsAvaliable = true;

            if (!Model.AppModel.Social.GameCenter.IsAuthenticated)
                Model.AppModel.Social.GameCenter.Login();
        }

        private static void TryShowLevelUpPopup(UserReadContext user)
        {
            var oldLevel = user.Experience.OldLevel;
            var level = user.Experience.Level;

            if (oldLevel == null)
                return;

            if (oldLevel == null || level <= oldLevel)
                return;

            // Experience is the gap between consecutive table entries. For example, level 4 gives
            // PointsForLevel[3] minus PointsForLevel[2], and level 1 uses 0 as the previous value.
            var experience = StaticData.Current.UserLevelData.PointsForLevel[level - 1];
            var experienceFromPrevLevel = level <= 1 ? 0 : StaticData.Current.UserLevelData.PointsForLevel[level - 2];

            AppViewModel.Alerts.Open(PopupType.LevelUpPopup,
                new LevelUpContext.State
                {
                    OldLevel = oldLevel.Value,
                    NewLevel = level,
                    Experience = experience - experienceFromPrevLevel,
                    Callback = () =>
                    {
                        // The aggressive pack form takes priority; the Google Play alert is tried
                        // only when that form did not open.
                        if (TryOpenAggressivePackForm())
                            return;

                        TryShowGooglePlusAlert();
                    }
                });

            // Written right after the popup opens, not when it closes. The next refresh then sees
            // no gain and shows no duplicate popup.
            using (var user1 = Model.Base.AppModel.EditUser())
                user1.Experience.OldLevel = user.Experience.Level;
        }

        /// <summary>
        /// Runs later from the popup callback, so it reads the user anew. It needs the feature
        /// enabled, exactly level 10, and a first-deposit state.
        /// </summary>
        private static bool TryOpenAggressivePackForm()
        {
            if (!Model.AppModel.Settings.Features.AggressivePacks.Enabled)
                return false;

            using (var user = Model.Base.AppModel.ReadUser())
            {
                if (user.Experience.Level != AggressivePackAppearanceLevel)
                    return false;

                if (user.Quests.GetFirstDepositState() == null)
                    return false;
            }

            AppViewModel.Forms.Open(FormType.AggressivePackItemsForm, new AggressivePackFormContext.State());
            return true;
        }

        private static bool TryShowGooglePlusAlert()
        {
            // Only when Google Play is supported and not yet authenticated, and only at exactly
            // level 3.
            if (!Model.AppModel.Social.GooglePlay.IsSupported || Model.AppModel.Social.GooglePlay.IsAuthenticated)
                return false;

            using (var user = Model.Base.AppModel.ReadUser())
            {
                if (user.Experience.Level != GooglePlayAppearanceLevel)
                    return false;
            }

            AppViewModel.Alerts.Open(PopupType.GooglePlayPopup, null);

            return true;
        }
    }
}
