/*
 * Confirms the purchase of a resource pack by showing its price, a general description, and an
 * alert that changes when buying would cause some resources to be lost. The alert, the loss
 * message and the building name go into three formatted parts, and the last two share one index.
 * OK and Cancel pass true or false to the caller's SetChoice callback, if one is given, before
 * closing.
 */
using System;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Controls;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common;
using Assets.Model.Base.Common.Misc;
using Assets.Model.Common.Misc;
using Assets.Model.Common.Localization;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;

namespace Assets.ViewModel.Base.Popups
{
	public class ResourcePackBuyingPopupContext : PopupContext<ResourcePackBuyingPopupContext.State>
	{	
		public class State
		{			
			public Resources Price;
			
			public Action<bool> SetChoice;						
			public LostResourcesParams ResourcesWillLost;
		}
										
		public readonly ResourcesContext MissingResources = new ResourcesContext();		
        public readonly Property<FormattedString> Part1 = new Property<FormattedString>();
        public readonly Property<FormattedString> Part2 = new Property<FormattedString>();
		public readonly Property<FormattedString> Part3 = new Property<FormattedString>();
		        
		public readonly StringProperty AlertText = new StringProperty();		
        public readonly StringProperty Text = new StringProperty();   

		protected override void Set()
		{			
			MissingResources.Set(CurrentState.Price, string.Empty, null, null);			
			Text.Set(Localizer.Instance.Localize("popup-purchaseConformation-generalDescription"));
			// A GetAny result above zero on the resources to be lost selects the loss warning;
			// otherwise a plain purchase note is shown.
			AlertText.Set(CurrentState.ResourcesWillLost.Res.GetAny() > 0 ? Localizer.Instance.Localize("forms-blackMarket-resource-lossInfoAfterResourcePackWasBought") : Localizer.Instance.Localize("popups-resourcePackBuyingPopup-resourcePackBuyingInfo"));


			Part1.Set(new FormattedString { Value = AlertText.Value });

		    // Later checks override earlier ones, so the index follows the last matching resource
		    // in the order titanite, uranium, money. For example, losing titanite and uranium
		    // gives 2, losing money gives 3 whatever else is lost, and losing nothing leaves it at
		    // 1.
		    var index = 1; 
            if (CurrentState.ResourcesWillLost.Res.Titanite > 0)
                index = 1;
            if (CurrentState.ResourcesWillLost.Res.Uranium > 0)
                index = 2;
            if (CurrentState.ResourcesWillLost.Res.Money > 0)
                index = 3;
            
            Part2.Set(new FormattedString { Value = CurrentState.ResourcesWillLost.Message, Index = index });
			Part3.Set(new FormattedString { Value = CurrentState.ResourcesWillLost.BuildingName, Index = index });		   
		}

		public void OnOkClick()
		{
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
