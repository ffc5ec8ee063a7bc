/*
 * Adds construction progress to the leveled building view-model. While the building is in
 * progress, UpdateDetails enables a normalized refresh through which RefreshOnNormalized keeps the
 * remaining-time text current, and otherwise it disables that refresh. RefreshAnimation pushes the
 * progress fraction and remaining seconds only when the in-progress state differs from the last
 * recorded one, which is held in _wereInProgress.
 */
using System;
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Controls.MainScene.Sector.Buildings
{
    public class SectorBuildingUpgradeableContext : SectorBuildingLeveledContext
    {
        public readonly BoolProperty InProgress = new BoolProperty();
        public readonly StringProperty LeftConstructionTime = new StringProperty();
        public readonly FloatProperty LeftConstructionSeconds = new FloatProperty();
        public readonly BoolProperty ResetProgress = new BoolProperty();
        public readonly FloatProperty ProgressValue = new FloatProperty();
        /// <summary>
        /// The last in-progress state RefreshAnimation acted on. It starts false, so the first
        /// building already in progress triggers an update.
        /// </summary>
        private bool _wereInProgress;

        protected override void RefreshOnNormalized(UserReadContext user)
        {
            // With no building referenced there is nothing to time, so the periodic refresh is
            // turned off.
            if (this._building.IsNull)
            {
                this.Subscriber.DisableOnNormalized();
                return;
            }
            RefreshBuildingProgress(this._building.Get(user));
        }

        protected override void ResetDetails()
        {
            base.ResetDetails();
            this.InProgress.Set(false);
            // Stops the timer refresh so a cleared view does not keep updating.
            this.Subscriber.DisableOnNormalized();
        }

        protected override void UpdateDetails(UserReadContext user, SceneObject so)
        {
            base.UpdateDetails(user, so);
            if (so.InProgress)
            {
                this.Subscriber.EnableOnNormalized(user);
                this.InProgress.Set(true);
                RefreshBuildingProgress(so);
            }
            else
            {
                this.InProgress.Set(false);
                this.Subscriber.DisableOnNormalized();
            }
            this.ResetProgress.Set(false);
            RefreshAnimation(so);
        }

        private void RefreshBuildingProgress(SceneObject so)
        {
            var leftTime = so.ConstructionInfo.LeftTime;
            // When no left time is known, the previous text is kept.
            if (leftTime != null)
            {
                this.LeftConstructionTime.Set(DateFormatHelper.GetDateTimeString(leftTime.Value, DateFormatModes.Short));
            }
        }

        private void RefreshAnimation(SceneObject sceneObject)
        {
            if (sceneObject == null || sceneObject.ConstructionInfo == null)
            {
                return;
            }

            bool inProgress = sceneObject.ConstructionInfo.IsInProgress;

            // An unchanged state returns early, so ProgressValue and LeftConstructionSeconds are
            // set only when construction starts or ends.
            if (this._wereInProgress == inProgress)
            {
                return;
            }

            var progressValue = sceneObject.ConstructionInfo.Progress;
            if (progressValue != null)
            {
                // Progress arrives on a 0 to 100 scale and is stored as a fraction. For example,
                // 45 becomes 0.45.
                this.ProgressValue.Set(progressValue.Value / 100f);
            }

            var leftTime = sceneObject.ConstructionInfo.LeftTime;
            if (leftTime != null)
            {
                this.LeftConstructionSeconds.Set(Convert.ToSingle(leftTime.Value.TotalSeconds));
            }

            this._wereInProgress = inProgress;
        }
    }
}
