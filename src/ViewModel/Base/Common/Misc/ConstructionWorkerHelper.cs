/*
 * Buys or activates a construction worker for the user. It picks one of three routes: activate a
 * black-market worker item the user already owns, buy a black-market worker item, or buy a regular
 * worker at its next price. User state is read in two separate using blocks. The first decides
 * whether an owned item can simply be activated, and the second fetches the price. Purchases then
 * go through a confirmation popup, which a Yes/No message box may precede.
 */
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Commands;
using Assets.Model.Gameplay.Shop.BlackMarket.Commands;
using Assets.Model.Base.Gameplay.Shop.Commands;
using Assets.Model.Gameplay.Shop.Commands;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Gameplay.Users;
using Assets.ViewModel.Base.Popups;
using Assets.ViewModel.Popups;
using System;
using System.Linq;

namespace Assets.ViewModel.Base.Common.Misc
{
	public static class ConstructionWorkerHelper
	{
		public static void BuyAndUseWorker(bool isAdditionalWorker, int id = -1, Action ifError = null)
		{
			// An additional worker with no id given falls back to the first configured
			// additional-worker id. If none are configured, the method returns without doing
			// anything, so ifError is not invoked either.
			if (isAdditionalWorker && id == -1)
			{
				var additionalWorkersIds = StaticData.Current.BlackMarketData.AdditionalWorkersIds;
				if (additionalWorkersIds == null || additionalWorkersIds.Count == 0)
				{
					return;
				}
				id = additionalWorkersIds[0];
			}

			Resources price;
			bool haveAdditionalWorkerItems, isActiveItemsExists;
			int itemsCount;
			using (var user = AppModel.ReadUserOrUseCurrent())
			{
				haveAdditionalWorkerItems = ConstructionWorkerHelper.HaveAdditionalWorkerItems(user);
				itemsCount = user.BlackMarket.GetItemsCount(id);
				// True when at least one of the user's workers is in the Disabled state.
				isActiveItemsExists = user.Workers.Workers.Count(worker => worker.State == WorkerState.Disabled) > 0;
			}

			// Owned items of this id are activated one at a time, with no price shown and no
			// confirmation. This route also requires owning at least one item of any
			// additional-worker id.
			if (haveAdditionalWorkerItems && isAdditionalWorker && itemsCount > 0)
			{
				new ActivateBlackMarketItemCmd(id, 1).BlockUi().IfError(ifError).Execute();
				return;
			}

			using (var user = AppModel.ReadUserOrUseCurrent())
			{
				price = isAdditionalWorker
					? user.Shop.GetBlackMarketItemPrice(id)
					: StaticData.Current.ConstructionData.GetWorkerNextPrice(user.ConstructionData.ConstructionWorkersCount);
			}

			var approveMessage = Localizer.Instance.Localize("forms-buildingShop-workers_buyAlert");
			var approveButtonText = Localizer.Instance.Localize("popups-purchaseConformationPopup-button-confirm");

			// The command is only built here. It executes when the user confirms in the purchase
			// popup.
			Action buyCommand = isAdditionalWorker
				? (Action) new BuyBlackMarketItemCmd(id, activate: true, count: 1).BlockUi().IfError(ifError).Execute
				: new BuyConstructionWorkerCmd().BlockUi().IfError(ifError).Execute;

			var confirmState = new MiniBankPurchaseConfirmationContext.State(price, buyCommand, approveMessage, approveButtonText);

			// A user who owns additional-worker items but has no disabled worker first sees a
			// red-button Yes/No box. The confirmation popup opens only on Yes, and any other
			// answer drops the purchase.
			if (haveAdditionalWorkerItems && !isActiveItemsExists)
			{
				AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("popups-additioanalWorker-changeWorker"), DialogResult.Yes | DialogResult.No, true, result =>
				{
					if (result == DialogResult.Yes)
						AppViewModel.Popups.Open(PopupType.PurchaseConfirmationPopup, confirmState);
				}, null, null, false, ButtonColor.Red);
			}
			else
				AppViewModel.Popups.Open(PopupType.PurchaseConfirmationPopup, confirmState);
		}

		/// <summary>
		/// Sums the owned counts across every configured additional-worker id and returns true when
		/// the total is positive.
		/// </summary>
		private static bool HaveAdditionalWorkerItems(Model.Gameplay.UserReadContext user)
		{
			var itemsCount = 0;

			foreach (var itemId in StaticData.Current.BlackMarketData.AdditionalWorkersIds)
				itemsCount += user.BlackMarket.GetItemsCount(itemId);

			return itemsCount > 0;
		}
	}
}
