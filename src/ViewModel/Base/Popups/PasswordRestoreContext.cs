/*
 * Shows a gold money amount rounded to a whole number, together with a text. OnOpenBank opens the
 * bank form and closes the popup only while AppModel.IsActive is true; otherwise the click does
 * nothing.
 */
using System;
using Assets.Model.Base;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Popups
{
	public class PasswordRestoreContext : PopupContext<PasswordRestoreContext.State>
	{	
		public class State
		{			
			public double GoldMoneyCount;
			public string Text;
		}

		public readonly DoubleProperty GoldMoneyCount = new DoubleProperty();
		public readonly StringProperty Text = new StringProperty();

		protected override void Set()
		{			
			GoldMoneyCount.Set(Math.Round(CurrentState.GoldMoneyCount));
			Text.Set(CurrentState.Text);
		}

		public void ClosePopup()
		{			
			Close(false);
		}
		
		public void OnOpenBank()
		{
			if (AppModel.IsActive)
    		{
    			AppViewModel.Forms.Open(FormType.BankForm);
    			ClosePopup();
    		}
		}	
	}
}
