using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Commands;
using Assets.Model.Gameplay.Shop.BlackMarket.Commands;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.Model.Network.GameServer;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.Model.Common.Misc;

namespace Assets.ViewModel.Base.Forms.BlackMarket
{
	/// <summary>
	/// Shop entry whose buy button either buys, or buys and then activates, depending on whether
	/// the item carries VIP activator data.
	/// </summary>
	public class BlackMarketAdditionalRobberyItemContext : BlackMarketItemBaseContext
	{

		public readonly Assets.ViewModel.Common.Contextes.Core.StringProperty BuyButtonText = new Assets.ViewModel.Common.Contextes.Core.StringProperty();

		protected override void Refresh(UserReadContext user)
		{
			SetAmount(Count);
			Name.Set(BaseItem.Name);

			// The caption must match which action the view wires to the button, so it is chosen
			// from the same VipActivatorData check.
			BuyButtonText.SetLocalizedValue(BaseItem.VipActivatorData != null
				? "forms-blackMarket-items-buttonBuyAndUse"
				: "forms-blackMarket-items-buttonBuy");
			
			StorageUseButtonVisibility.Set(Count > 0);

			if (BaseItem.ConstructionWorkersData != null)
				StorageUseButtonVisibility.Set(Count > 0);
		}

		protected override void BuyItem()
		{
			OpenBuyingConfirmationPopup(ExcecuteBuyCommand);
		}

		void ExcecuteBuyCommand()
		{
			var cmd = new BuyBlackMarketItemCmd(BaseItem.Id, false, 1);

			// The entry is marked dirty as soon as the purchase starts, so stock and buttons
			// refresh without waiting for the server reply.
			cmd.IfStarting((cmd3) => MarkAsDirty()).Execute();
		}

		protected override void UseItem()
		{
			ActivateItem();
		}

		/// <summary>
		/// Usage is validated under a short read lock that is released before the command runs, so
		/// the command never executes while the user is held open.
		/// </summary>
		protected void ActivateItem()
		{
			using (var user = AppModel.ReadUser())
			{
				if (!BlackMarketItemHelper.ValidateAdditionalRobberyItemUsage(user))
					return;
			}

			var cmd = new ActivateBlackMarketItemCmd(ItemId, 1);
			cmd.IfOk(cmd2 => MarkAsDirty()).Execute();
		}

		protected override void BuyAndUseItem()
		{
			OpenBuyingConfirmationPopup(ExcecuteBuyAndUseCommand);
		}

		void ExcecuteBuyAndUseCommand()
		{
			var cmd = new BuyBlackMarketItemCmd(BaseItem.Id, false, 1);
			// Activation is chained on IfOk, so a failed purchase never triggers a use attempt.
			cmd.IfStarting((cmd2) => MarkAsDirty()).IfOk(ActivateItem).Execute();
		}
	}
}
