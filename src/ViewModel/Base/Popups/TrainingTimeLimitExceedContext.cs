/*
 * Tells the user that a training time limit was exceeded for a building type. On each refresh it
 * rebuilds the info text and looks up the user's highest-level building of that type. A building
 * below level 20 is kept as the target and enables a second button, whose OnSubmit closes this
 * popup and opens that building's info form.
 */
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Model.Common.Localization;
using Assets.ViewModel.Base.Forms.BuildingInfo;

namespace Assets.ViewModel.Base.Popups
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

        /// <summary>
        /// Nothing is set here; Info and ShowSecondButton are filled on each Refresh instead.
        /// </summary>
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
            var tower = user.Sector.GetBuildingWithMaxLevel(CurrentState.BuildingType.Id);
            if (tower != null && tower.Level < 20)
                _targetBuilding = new UserRef<SceneObject>(user, tower);
            ShowSecondButton.Set(tower != null && tower.Level < 20);
        }

        public void OnOkClick()
        {
            Close(true);
        }

        public void OnSubmit()
        {            
            // Without a stored target, OnSubmit only closes this popup by its type.
            if (_targetBuilding.IsNull)
            {
				AppViewModel.Popups.Close(PopupType.TrainingTimeLimitExceedPopup);
            }
            else
            {				
				AppViewModel.Popups.Close(PopupType.TrainingTimeLimitExceedPopup);
				AppViewModel.Forms.Open(FormType.BuildingInfoForm, new BuildingInfoContext.State(_targetBuilding));
            }
        }
		
		public void ClosePopup()
		{
			Close(false);
		}	
	}
}
