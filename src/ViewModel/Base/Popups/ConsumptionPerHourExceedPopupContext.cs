/*
 * Warns that hourly consumption is exceeded; OK and Cancel pass true or false to the caller's
 * SetChoice callback, if one is given, and then close the popup.
 */
using System;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Model.Common.Localization;

namespace Assets.ViewModel.Base.Popups
{
	public class ConsumptionPerHourExceedPopupContext : PopupContext<ConsumptionPerHourExceedPopupContext.State>
	{	
		public class State
		{			
			public Action<bool> SetChoice;
		}

		public readonly StringProperty ConsuptionExceeded = new StringProperty();

		protected override void Set()
		{			
			ConsuptionExceeded.Set(Localizer.Instance.Localize("popups-ConsumptionPerHourExceedPopup-message"));
		}
		
		public void OnOkClick()
		{
			// The callback runs before Close, while CurrentState is still in place.
			if (CurrentState.SetChoice != null)
				CurrentState.SetChoice(true);
			ClosePopup();
		}

		public void OnCancelClick()
		{
			if (CurrentState.SetChoice != null)
				CurrentState.SetChoice(false);
			ClosePopup();
		}

		public void ClosePopup()
		{
			Close(false);
		}	
	}
}
