using Assets.Model;
using Assets.Model.Gameplay;
using Assets.Model.Base.Common.Values;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Gems.Commands;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Forms.BuildingInfo;
using Assets.ViewModel.Base.Popups.ActivategemPopup;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Popups
{
	/// <summary>
	/// A gem picked in the gem workshop's storage, shown with its bonuses; its button sets it into the
	/// slot the workshop offers, or, when the workshop's level does not allow the gem yet, opens the
	/// workshop to be upgraded.
	/// </summary>
	public class ActivateGemPopupContext : PopupContext<ActivateGemPopupContext.State>
	{
		public class State
		{
			public long GemId;
			public int SlotId;
		}

		public readonly GemInfoContext GemInfo = new GemInfoContext();
		public readonly StringProperty InfoText = new StringProperty();
		public readonly StringProperty ButtonText = new StringProperty();

		private bool _activationAllowed;
		private UserRef<SceneObject> _gemLab;

		protected override void Set()
		{
			using (var user = AppModel.ReadUserOrUseCurrent())
			{
				var gem = user.Gem.Get(CurrentState.GemId);
				var gemLab = user.Sector.GetBuildingByType((int)ConstructionsOld.GemWorkshop);
				_gemLab = new UserRef<SceneObject>(user, gemLab);
				_activationAllowed = GemsHelper.GetGemActivationState(gemLab.Level, gem.Level);
				GemInfo.Set(gem);
				InfoText.Set(GemsHelper.GetActivationInfoText(_activationAllowed, GemsHelper.GetRequiredGemLabLevel(gemLab.Level, gem.Level)));
				ButtonText.Set(GemsHelper.GetButtonText(_activationAllowed));
			}
		}

		public void OnButtonClick()
		{
			Close();
			if (_activationAllowed)
				new ActivateGemCmd(CurrentState.GemId, CurrentState.SlotId).Execute();
			else
				AppViewModel.Forms.Open(FormType.BuildingInfoForm, new BuildingInfoContext.State(_gemLab));
		}
	}
}
