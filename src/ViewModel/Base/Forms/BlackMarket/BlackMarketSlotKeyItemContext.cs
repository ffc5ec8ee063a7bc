/*
 * Presents a black-market slot-key offer with buy-only controls. Refresh reads the user's owned
 * count for this item, then sets price, button and storage visibility. Buying goes through a
 * confirmation popup and then sends a purchase command for a single unit.
 */
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Commands;
using Assets.Model.Gameplay.Shop.BlackMarket.Commands;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Forms.BlackMarket
{
	public class BlackMarketSlotKeyItemContext : BlackMarketItemBaseContext
	{
		public readonly BoolProperty IsIncomeItem = new BoolProperty();
		public readonly BoolProperty ShowPrice = new BoolProperty();
		public readonly BoolProperty ShowBuyButton = new BoolProperty();
		public readonly BoolProperty ShowUseButton = new BoolProperty();
		public readonly StringProperty BuyButtonText = new StringProperty();
		public readonly StringProperty UseButtonText = new StringProperty();

		/// <summary>
		/// Price and the buy button appear only for an item the user does not own that has a price.
		/// The use and storage-use buttons are always hidden here. Storage visibility follows
		/// HasInStock.
		/// </summary>
		protected void Setparameters(UserReadContext user)
		{
			
			ShowPrice.Set(!IsOwnItem.Value && BaseItemPrice != null);
			this.Name.Set(BaseItem.Name);
			ShowBuyButton.Set(!IsOwnItem.Value && BaseItemPrice != null);
			ShowUseButton.Set(false);
			StorageVisibility.Set(HasInStock);
			StorageUseButtonVisibility.Set(false);
			BuyButtonText.Set(Localizer.Instance.Localize("forms-blackMarket-items-buttonBuy"));
			

		}
		protected override void Refresh(UserReadContext user)
		{
			// The owned count comes from the black-market inventory keyed by this item's id.
			SetAmount(user.BlackMarket.GetItemsCount(BaseItem.Id));

			Setparameters(user);
		}

		protected override void BuyItem()
		{
			OpenBuyingConfirmationPopup(ExcecuteBuyCommand);
		}

		private void ExcecuteBuyCommand()
		{
			// Purchases exactly one unit. The context is marked dirty as soon as the command
			// starts rather than only on success.
			new BuyBlackMarketItemCmd(BaseItem.Id, false, 1)
				.IfStarting(cmd => MarkAsDirty())
				.Execute();
		}
	}
}
