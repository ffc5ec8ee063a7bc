/*
 * Shows the contents of a bluelight bonus chest and lets the user open it. Refresh works in one of
 * two modes. Outside the black market it takes the first bonus obtained in the active bluelight
 * event, remembers its id and owned count, and sends a command to remove that bonus from the
 * event. From the black market it shows the item given in State, already opened. OnOpenChest
 * activates the remembered item, and the close paths report to CloseCallback whether the user went
 * on to My Items.
 */
namespace Assets.ViewModel.Base.Popups {
	using System;
	using System.Linq;

	using Assets.Model.Base;
	using Assets.Model;
	using Assets.Model.Common.Logging;
	using Assets.Model.Base.Gameplay;
	using Assets.Model.Gameplay;
	using Assets.Model.Base.Gameplay.Bluelight.Data;
	using Assets.Model.Base.Gameplay.Shop.BlackMarket.Commands;
	using Assets.Model.Gameplay.Shop.BlackMarket.Commands;
	using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
	using Assets.Model.Gameplay.Shop.BlackMarket.Data;
	using Assets.Model.Base.Gameplay.Static;
	using Assets.Model.Gameplay.Static;
	using Assets.Model.Base.Gameplay.Troops;
	using Assets.Model.Gameplay.Troops;
	using Assets.ViewModel.Base.Common.Contextes;
	using Assets.ViewModel.Common.Contextes;
	using Assets.ViewModel.Base.Common.Contextes.Core;
	using Assets.ViewModel.Common.Contextes.Core;
	using Assets.ViewModel.Base.Common.Navigation;
	using Assets.ViewModel.Common.Navigation;
	using Assets.ViewModel.Base.Forms.BlackMarket;
	using Assets.ViewModel.Forms.BlackMarket;
	using Assets.ViewModel.Base.Forms.MyItems;
	using Assets.ViewModel.Base.Forms.Questinfo;
	using Assets.ViewModel.Forms.Questinfo;
	using static Assets.ViewModel.Base.Forms.Questinfo.Trophies;

	using Assets.Model.Base.Gameplay.Login;
	using Assets.Model.Gameplay.Login;
	using Assets.ViewModel.Base.Forms.Authorization;
	using Assets.ViewModel.Forms.Authorization;
	using Assets.Model.Network.GameServer;
	using Assets.ViewModel.Base.Controls.TrophyItems;

	using Object = System.Object;

	public class BlueLightPopupContext : PopupContextRefreshable<BlueLightPopupContext.State> {
		/// <summary>
		/// Set only by the non-black-market path of Refresh. _count stays 0 on every other path,
		/// which makes OnOpenChest do nothing.
		/// </summary>
		private long? _stateId;
		private BlackMarketItemId _bonusId;
		/// <summary>
		/// Blocks repeated taps on OnOpenChest while an activation command is in flight.
		/// </summary>
		private bool _openingInProgress;
		private int _count;

		public readonly Collection<TrophyItemRegularContext> Content = new Collection<TrophyItemRegularContext>();

		public readonly BoolProperty Opened = new BoolProperty(); 
		public readonly BoolProperty ShowOpenButton = new BoolProperty();
		public readonly BoolProperty ShowBlackMarketButton = new BoolProperty();
		
		public readonly IntProperty ChestType = new IntProperty();
		public readonly StringProperty Name = new StringProperty();
		public readonly StringProperty ButtonText = new StringProperty();

		protected override void Refresh(UserReadContext user) {
			this.ShowOpenButton.Set(!this.CurrentState.FromBlackMarket);
			this.ButtonText.Set(Assets.Model.Common.Localization.Localizer.Instance.Localize(this.CurrentState.FromBlackMarket ? "global-app_ok" : "global-app_cancel"));

			BlackMarketItem blackMarketItem;

			BluelightState activeEvent = user.Bluelight.States.FirstOrDefault();
			if (!this.CurrentState.FromBlackMarket) {
				// With no active event or no obtained bonus, Refresh returns before filling any
				// display property.
				if (activeEvent == null || activeEvent.ObtainedBonusIds.Count == 0) {
					return;
				}

				this._stateId = activeEvent.EventId;
				this._bonusId = activeEvent.ObtainedBonusIds[0];
				this._count = user.BlackMarket.GetItemsCount((int)this._bonusId);

				blackMarketItem = StaticData.Current.BlackMarketData.GetType((int)activeEvent.ObtainedBonusIds[0]);

				// The shown bonus is removed from the event's obtained list once its data has been
				// read into this popup.
				new RemoveBlueLightBonusCmd(this._stateId.Value, this._bonusId).Execute();
			} else {
				this.Opened.Set(true);

				// The event entry is removed only if the event still lists this item as obtained.
				if (activeEvent != null && activeEvent.ObtainedBonusIds != null && activeEvent.ObtainedBonusIds.Contains((BlackMarketItemId)this.CurrentState.BlackMarketItemId)) {
					new RemoveBlueLightBonusCmd(activeEvent.EventId, (BlackMarketItemId)this.CurrentState.BlackMarketItemId).Execute();
				}

				blackMarketItem = StaticData.Current.BlackMarketData.GetType(CurrentState.BlackMarketItemId);
			}

			if (blackMarketItem != null && blackMarketItem.BluelightBonusData != null && blackMarketItem.BluelightBonusData.Prize != null) {
				// ChestType is the item id minus 12000, so an id of 12003 gives 3.
				this.ChestType.Set(blackMarketItem.Id - 12000);
				this.Name.Set(blackMarketItem.Name);
				this.Content.Set(
					user, 
					TrophiesHelper.GetTrophyItemContexts(
						user, 
						blackMarketItem.BluelightBonusData.Prize));
			}
		}

		public override void OnClosed() {
			if (this.CurrentState != null && this.CurrentState.CloseCallback != null) {
				// Reports false: the popup was closed without going to the black market.
				this.CurrentState.CloseCallback(false);
			}
		}

		public void OnClose() {
			this.Close(true);
		}

		public void OnOpenChest() {
			// Does nothing when none of this item is owned or when an activation is already
			// running.
			if (this._count <= 0 || this._openingInProgress) {
				return;
			}

			this._openingInProgress = true;

			new ActivateBlackMarketItemCmd((int)this._bonusId)
				.IfOk(delegate(IGameCmd cmd) {
					this.Opened.Set(true);
					this.ShowBlackMarketButton.Set(true);
					this.ShowOpenButton.Set(false);
				})
				.IfFinished(delegate {
					// The flag is cleared in the finished callback, so a later tap can try again.
					this._openingInProgress = false;
				})
				.Execute();
		}

		public void OnOpenBlackmarket() {
			this.Close(true);

			if (this.CurrentState != null && this.CurrentState.CloseCallback != null) {
				// Reports true, then opens My Items on the miscellaneous category.
				this.CurrentState.CloseCallback(true);
			}

			AppViewModel.Forms.Open(
				FormType.MyItems, 
				new MyItemsBaseContext.State() {
					Category = Categories.MiscItems
				});
		}

		/// <summary>
		/// FromBlackMarket chooses between the two Refresh paths. BlackMarketItemId is read only on
		/// the black-market path.
		/// </summary>
		public class State {
			public bool FromBlackMarket;
			public int BlackMarketItemId;

			public Action<bool> CloseCallback;
		}
	}
}
