/*
 * Tells the player that a building type's training time limit was exceeded. Set does nothing;
 * Refresh fills the text and looks for the user's highest-level building of that type. Only when
 * it is below level 20 is it remembered and the second button shown, and OnSubmit then closes the
 * popup and opens that building's info form.
 */
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.ViewModel.Common;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Forms.BuildingInfo;
using Assets.ViewModel.Base;

namespace Assets.ViewModel.Popups
{
    public class TrainingTimeLimitExceedContext : PopupContextRefreshable<TrainingTimeLimitExceedContext.State>
    {
        public class State
        {
            public SceneObjectType BuildingType;
        }

        private UserRef<SceneObject> _targetBuilding;

        public readonly StringProperty Info = new StringProperty();
        public readonly BoolProperty ShowSecondButton = new BoolProperty();

        protected override void Set()
        {
        }

        protected override void Refresh(UserReadContext user)
        {
            SetTargetBuilding(user);
        }

        private void SetTargetBuilding(UserReadContext user)
        {
            Info.Set(Localizer.Instance.Localize("popups-trainingTimeLimitExceededPopup-trainingTimeLimitationInfo", CurrentState.BuildingType.Name));

            var sceneObject = user.Sector.GetBuildingWithMaxLevel(CurrentState.BuildingType.Id);

            // The limit is strict: a building at level 19 qualifies, one at 20 does not.
            // ShowSecondButton uses the same test.
            if (sceneObject != null && sceneObject.Level < 20)
            {
                _targetBuilding = new UserRef<SceneObject>(user, sceneObject);
            }

            ShowSecondButton.Set(sceneObject != null && sceneObject.Level < 20);
        }

        public void OnOkClick()
        {
            // Unlike ClosePopup, the OK button closes with true.
            Close(true);
        }

        public void OnSubmit()
        {
            // OnSubmit checks IsNull to tell whether a building was remembered; in both cases the
            // popup closes, and the form opens only when there is a building.
            if (_targetBuilding.IsNull)
            {
                AppViewModel.Popups.Close(PopupType.TrainingTimeLimitExceedPopup);
            }
            else
            {
                AppViewModel.Popups.Close(PopupType.TrainingTimeLimitExceedPopup);

                var state = new BuildingInfoContext.State(_targetBuilding);

                AppViewModel.Forms.Open(FormType.BuildingInfoForm, state);
            }
        }

        public void ClosePopup()
        {
            Close();
        }
    }
}
