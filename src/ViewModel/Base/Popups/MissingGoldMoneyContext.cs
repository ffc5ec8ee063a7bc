/*
 * Handles a popup shown when the user lacks resources, construction blocks or gold money. Set
 * computes three sufficiency flags from the state and uses them to pick default texts when the
 * caller supplies none. When no OnClick callback is given, OnClick uses the same flags to choose a
 * form: missing resources open the black market, then missing construction blocks open its items
 * tab, then missing gold money opens the bank. Set must run before OnClick, because the flags are
 * only computed there.
 */
using System;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls;
using Assets.Model.Base.Gameplay.Common;
using Assets.ViewModel.Base.Forms.BlackMarket;

namespace Assets.ViewModel.Base.Popups
{
	public class MissingGoldMoneyContext : PopupContext<MissingGoldMoneyContext.State>
	{	
		public class State
		{			
			public Resources MissingResources;
			public int ConstructionBlocks;
			public string Text;
			public string ButtonText;
			public string ButtonText2;			
			public Action OnClick;
			public Action OnClick2;
		}
										
		public readonly ResourcesContext MissingResources = new ResourcesContext();
        public readonly StringProperty Text = new StringProperty();
        public readonly StringProperty ButtonText = new StringProperty();
        public readonly StringProperty ButtonText2 = new StringProperty();
		public readonly BoolProperty ShowSecondButton = new BoolProperty();

		private Resources _missingResources;
		private bool _isEnoughtResources;
		private bool _isEnoughtConstructionBlocks;
		private bool _isEnoughtGoldMoney;

		protected override void Set()
		{			
			MissingResources.Set(CurrentState.MissingResources, string.Empty, null, null);
			// Zero means no block shortfall, so the block line is added only when the state asks
			// for it.
			if (CurrentState.ConstructionBlocks != 0)
				MissingResources.SetConstructionBlocks(CurrentState.ConstructionBlocks, true, string.Empty);
			_missingResources = CurrentState.MissingResources;
			_isEnoughtConstructionBlocks = CurrentState.ConstructionBlocks <= 0;
			// A resource counts as sufficient when its missing amount is zero or below; only
			// money, uranium and titanite are checked here, and gold money is checked separately.
			_isEnoughtResources = _missingResources.Money <= 0 && _missingResources.Uranium <= 0 && _missingResources.Titanite <= 0;
			_isEnoughtGoldMoney = _missingResources.GoldMoney <= 0;
			if (!string.IsNullOrEmpty(CurrentState.Text))
				Text.Set(CurrentState.Text);
			else
				Text.SetLocalizedValue(_isEnoughtGoldMoney ? "popups-MissingGoldMoneyPopup-notEnoughResources" : "popups-MissingGoldMoneyPopup-notEnoughGoldMoney");
			if (!string.IsNullOrEmpty(CurrentState.ButtonText))
				ButtonText.Set(CurrentState.ButtonText);
			else
				ButtonText.SetLocalizedValue(_isEnoughtGoldMoney ? "popups-MissingGoldMoneyPopup-buttonToBlackMarket" : "forms-common-buttonToBank");

			ShowSecondButton.Set(!string.IsNullOrEmpty(CurrentState.ButtonText2));
			ButtonText2.Set(CurrentState.ButtonText2);
		}

		public void ClosePopup()
		{
			Close(false);
		}

		public void OnClick()
		{
			// A supplied callback takes the place of all the form routing below.
			if (CurrentState.OnClick != null)
            {
                CurrentState.OnClick();
                ClosePopup();
                return;
            }
			if (!_isEnoughtResources)
				AppViewModel.Forms.Open(FormType.BlackMarketForm, new BlackMarketContext.State { MissingResources = _missingResources });
            else if (!_isEnoughtConstructionBlocks)
                AppViewModel.Forms.Open(FormType.BlackMarketForm, new BlackMarketContext.State { MissingConstructionBlocks = CurrentState.ConstructionBlocks, TabToOpen = BlackMarketContext.Tab.Items, ItemsState = new BlackMarketItemsContext.State { TabToOpen = BlackMarketItemsContext.Tab.Items } });
			else
            if (!_isEnoughtGoldMoney)
                AppViewModel.Forms.Open(FormType.BankForm, null);
			ClosePopup();
		}

        public void OnClick2()
        {
            if (CurrentState.OnClick2 != null)
                CurrentState.OnClick2();
            ClosePopup();
        }
	}
}
