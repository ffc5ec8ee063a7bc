/*
 * Previews the reward of a bluelight chest given by its black-market item id. Refresh looks the
 * item up in static data and fills the crystal price and the trophy list from its bluelight prize.
 * If the item, its bonus data or its prize is missing, nothing is shown.
 */
namespace Assets.ViewModel.Base.Popups {
	using Assets.Model.Common.Localization;
	using Assets.Model.Base.Gameplay;
	using Assets.Model.Gameplay;
	using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
	using Assets.Model.Gameplay.Shop.BlackMarket.Data;
	using Assets.Model.Base.Gameplay.Static;
	using Assets.Model.Gameplay.Static;
	using Assets.ViewModel.Base.Common.Contextes;
	using Assets.ViewModel.Common.Contextes;
	using Assets.ViewModel.Base.Common.Contextes.Core;
	using Assets.ViewModel.Common.Contextes.Core;
	using Assets.ViewModel.Common.Localization;
	using Assets.ViewModel.Base.Common.Navigation;
	using Assets.ViewModel.Common.Navigation;
	using Assets.ViewModel.Base.Forms.Questinfo;
	using Assets.ViewModel.Forms.Questinfo;
	using static Assets.ViewModel.Base.Forms.Questinfo.Trophies;
	using Assets.ViewModel.Base.Controls.TrophyItems;

	public class BluelightChestRewardPopupContext : PopupContextRefreshable<BluelightChestRewardPopupContext.State> {
		public readonly Collection<TrophyItemRegularContext> Content = new Collection<TrophyItemRegularContext>();

		public readonly BoolProperty OpenReward = new BoolProperty();

		public readonly StringProperty TotalValue = new StringProperty();

		protected override void Refresh(UserReadContext user) {
			BlackMarketItem blackMarketItem = StaticData.Current.BlackMarketData.GetType(this.CurrentState.BlackMarketItemId);

			if (blackMarketItem != null && blackMarketItem.BluelightBonusData != null && blackMarketItem.BluelightBonusData.Prize != null) {
				// TotalValue shows the bonus's crystal price, set only when a prize exists
				// alongside it.
				this.TotalValue.Set(blackMarketItem.BluelightBonusData.PriceCrystals);
				
				this.Content.Set(
					user, 
					TrophiesHelper.GetTrophyItemContexts(
						user, 
						blackMarketItem.BluelightBonusData.Prize));
			}
		}

		public void OnClose() {
			// Closes with false, where the other bluelight popups pass true.
			this.Close(false);
		}

		/// <summary>
		/// Names only the item to preview. The popup reads nothing else from its caller.
		/// </summary>
		public class State {
			public int BlackMarketItemId;
		}
	}
}
