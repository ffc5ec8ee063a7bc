/*
 * Base for store purchase commands sent to the game server. Before editing, it reads the gold
 * bonus from an unfinished first-deposit quest. After the reply, it applies the returned account
 * and totals gold over every purchase the server validated, showing one notification for the sum.
 * Server faults show an error dialog whose response restarts the app through AppViewModel.Restart.
 */
namespace Assets.Model.Gameplay.Payments
{
	using System.Collections.Generic;
	using System.Linq;
	using Dependencies.Payments;
	using Model.Common.Analytics;
	using Model.Common.Events;
	using Model.Network.GameServer;
	using Model.Network.GameServer.Dto;
	using Model.Network.GameServer.Utils;
	using Serialization;
	using Users.Data;
	using ViewModel;
	using ViewModel.Popups;

	public abstract class BasePayCmd<TIn> : UserEditCmd<TIn, BasePayCmd<TIn>.Output>
	{
		protected readonly List<Purchase> Purchases;
		protected long AdditionalBonus;

		protected BasePayCmd(List<Purchase> purchases)
		{
			EventCategory = EventCategory.Bank;
			Purchases = purchases;
		}

		protected override void PreEdit(UserEditContext user, TIn input)
		{
		    base.PreEdit(user, input);
			// The bonus is kept in a field so GetBlackMoneyCountByProduct can add it once per
			// successful purchase.
			AdditionalBonus = GetAggressivePackBonus(user);
		}

		protected override void Edit(UserEditContext user, TIn input, Output output)
		{
			user.Resources.UpdateAccount(output.Account);
			EditOnFullUserRefresh(user, input, output);
		}

		protected override void EditOnFullUserRefresh(UserEditContext user, TIn input, Output output)
		{
		    var blackMoneyCount = 0;
		    // Results is indexed in step with Purchases, so it must have at least Purchases.Count
		    // entries; purchases that fail validation add nothing.
		    for (var i = 0; i < Purchases.Count; i++)
		    {
		        if (output.Results[i] == PurchaseValidationResult.Success)
		            blackMoneyCount += GetBlackMoneyCountByProduct(Purchases[i]);
		    }
		    if (blackMoneyCount > 0)
		        user.Notifications.GoldMoneyAdded(blackMoneyCount);
		}

		/// <summary>
		/// Returns 0 when there is no first-deposit state, the state is completed, its quest is
		/// missing or the bonus has no resources; otherwise returns the gold part of the quest
		/// bonus.
		/// </summary>
		private static long GetAggressivePackBonus(UserReadContext user)
		{
		    var purchasePackQuestState = user.Quests.GetFirstDepositState();
            if (purchasePackQuestState == null || purchasePackQuestState.StateId == Quests.Data.QuestStateId.Completed)
            {
                return 0;
            }
			Quests.Data.Quest quest = user.Quests[purchasePackQuestState.QuestId];
			if (quest == null)
			{
				return 0;
			}

            var bonuses = user.Quests.GetBonuses(quest, purchasePackQuestState);
            if (bonuses.Resources != null)
            {
                return (long) bonuses.Resources.GoldMoney;
            }
			return 0;
		}

		public class Output
		{
			[Json("a")]
			public UserAccount Account;

			[Json("r")]
			public PurchaseValidationResult[] Results;
		}

		protected override void HandleError(FaultDto faultDto)
		{
			StaticEvent.DispatchEnqueue(new GlobalEventGameCmdError
			{
				Command = this,
				Message = AppModel.Errors.GetMessage(faultDto, Model.Common.Errors.ErrorSource.GameCommand),
				Buttons = DialogResult.Relogin,
				ResultProcessingAction = result => AppViewModel.Restart()
			});
		}

		/// <summary>
		/// AdditionalBonus is added for each successful purchase, even one whose product is not in
		/// the catalog. Example: a 100-gold product with a 20 bonus and an AdditionalBonus of 50
		/// gives 170. The long total is then narrowed to int.
		/// </summary>
		private int GetBlackMoneyCountByProduct(Purchase purchase)
		{
			var blackMoneyCount = AdditionalBonus;
			var product = AppModel.Payments.Products.FirstOrDefault(p => p.ProductId == purchase.ProductId);
			if (product != null)
			{
				blackMoneyCount += product.GoldMoney + product.GoldMoneyBonus;
			}
			return (int)blackMoneyCount;
		}
	}

	public class IapProduct
	{
		[Json("n")]
		public string ReferenceName;

		[Json("i")]
		public string ProductId;

		[Json("z")]
		public int PricePackId;

		[Json("g")]
		public long GoldMoney;

		[Json("b")]
		public long GoldMoneyBonus;

		[Json("a")]
		public double Amount;

		[Json("h")]
		public bool IsHidden;

		[Json("p")]
		public int PurchaseTier;

		[Json("e")]
		public int Economy;

		[Json("bo")]
		public bool IsBestOffer;

		[Json("po")]
		public bool IsPopularOffer;

		[JsonSkip]
		public string Price;
	}
}
