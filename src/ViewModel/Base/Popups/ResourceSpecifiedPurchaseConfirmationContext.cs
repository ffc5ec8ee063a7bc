/*
 * Confirmation popup that shows a text and a single cost. Gold money takes precedence over black
 * crystals. Confirming runs the caller's action and then closes the popup.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Common;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Popups
{
	public class ResourceSpecifiedPurchaseConfirmationContext : PopupContext<ResourceSpecifiedPurchaseConfirmationContext.State>
	{
		public class State
		{
			public Resources Resources;
			public string Text;
			public Action OnClick;
		}

		/// <summary>
		/// Maps ResourceTypeIndex values to the ResourceTypeId the view expects. Only these two
		/// keys exist, so any other lookup throws KeyNotFoundException.
		/// </summary>
		private readonly Dictionary<int, int> _resourceIndex = new Dictionary<int, int>
		{
			{ 6, 0 }, 
			{ 3, 1 }
		};

		public readonly StringProperty Text = new StringProperty();
		public readonly IntProperty ResourceCount = new IntProperty();
		public readonly IntProperty ResourceTypeId = new IntProperty();

		protected override void Set()
		{
			Text.Set(CurrentState.Text);

			// When neither amount is positive, ResourceCount and ResourceTypeId keep their earlier
			// values.
			if (CurrentState.Resources.GoldMoney > 0)
			{
				ResourceCount.Set((int)CurrentState.Resources.GoldMoney);
				ResourceTypeId.Set(_resourceIndex[(int)ResourceTypeIndex.Cryshtalls]);
			}
			else if (CurrentState.Resources.BlackCrystals > 0)
			{
				ResourceCount.Set((int)CurrentState.Resources.BlackCrystals);
				ResourceTypeId.Set(_resourceIndex[(int)ResourceTypeIndex.BlackCrystals]);
			}
		}

		public void OnClick()
		{
			// The caller's action runs before the popup closes.
			CurrentState.OnClick();
			ClosePopup();
		}
	}
}
