/*
 * Offers ways to take a gem out of a scene object. Set stops early when there is no gem or it has
 * no GemInfo. Otherwise ExtractGemHelper decides the popup variant from the user and the gem and
 * builds the extractor list, with Click passed in as each item's callback. Click runs the command
 * that fits the chosen action, or for a market item opens a purchase confirmation, and then closes
 * the popup.
 */
using System;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Gems.Commands;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Base.Popups.RemoveGemsPopup;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Commands;
using Assets.Model.Gameplay.Shop.BlackMarket.Commands;
using Assets.Model;

namespace Assets.ViewModel.Base.Popups
{
	public class ExtractGemPopupContext : PopupContext<ExtractGemPopupContext.State>
	{
		public readonly StringProperty DescriptionText = new StringProperty();
		public readonly StringProperty ExtractorExistanceInfo = new StringProperty();
		public readonly IntProperty ContentTypeId = new IntProperty();
		public readonly Collection<ExtractGemListItemContext> ExtractorsList = new Collection<ExtractGemListItemContext>();

		protected override void Set()
		{
			// When this returns early, none of the properties are set.
			if (CurrentState.Gem == null || CurrentState.Gem.GemInfo == null) return;

			ExtractGemPopupType popupType;
			// The popup type and the list are both computed inside one user read scope.
			using (var user = AppModel.ReadUserOrUseCurrent())
			{
				popupType = ExtractGemHelper.GetExtractGemPopupType(user, CurrentState.Gem);
				ExtractorsList.Set(ExtractGemHelper.GetExtractorsList(user, CurrentState.Gem, popupType, Click));
			}
			ContentTypeId.Set((int)popupType);
			ExtractorExistanceInfo.Set(ExtractGemHelper.GetExtractGemItemsExistanceInfoText(popupType));
			DescriptionText.Set(ExtractGemHelper.GetExtractGemPopupDesctiption(CurrentState.Gem));
		}

		private void Click(ExtractorActionType extractorActionType, int? itemId)
		{
			if (CurrentState.Gem == null) return;

			switch (extractorActionType)
			{
				case ExtractorActionType.Extract:
					// Extract with no item id returns before ClosePopup, so the popup stays open.
					if (!itemId.HasValue) return;
					new RemoveGemCmd(CurrentState.Gem.Id, itemId.Value).Execute();
					break;
				case ExtractorActionType.GoToMarket:
					// Here a missing id or an unknown item only breaks out of the switch, so the
					// popup still closes.
					if (!itemId.HasValue) break;
					var item = StaticData.Current.BlackMarketData.GetType(itemId.Value);
					if (item == null) break;
					// The removal runs only if the purchase succeeds, and it uses the bought
					// item's id as the extractor. This action runs only after the confirmation
					// popup is accepted.
					Action buyAction = new BuyBlackMarketItemCmd(item.Id, false, 1)
						.IfOk(cmd => new RemoveGemCmd(CurrentState.Gem.Id, item.Id).Execute())
						.Execute;
					AppViewModel.Alerts.Open(PopupType.PurchaseConfirmationPopup,
						new MiniBankPurchaseConfirmationContext.State(item.GetPrice(), buyAction, null, null, null, null));
					break;
				case ExtractorActionType.Destroy:
				// Destroy and FreeExtract run the same break command, without an item id.
				case ExtractorActionType.FreeExtract:
					new BreakGemCmd(CurrentState.Gem.Id)
					.Execute();
					break;
			}

			// Any other action value also reaches this line and closes the popup.
			ClosePopup();
		}

		public override void ClosePopup()
		{
			Close(true);
		}

		public class State
		{
			public SceneObject Gem;
		}
	}
}
