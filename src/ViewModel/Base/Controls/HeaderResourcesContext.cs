/*
 * Feeds the header bar with resource amounts, three fill ratios and an expand toggle. Refresh
 * reads the user's raw resources and their limits, and puts the black-market upgrade pack counts
 * into an AdditionalResources. It passes these, along with skill points, to the nested
 * ResourcesContext. Subscribe ties this context to the user through Subscriber.EnableOnNormalized,
 * and the header returns to collapsed each time the context is enabled.
 */
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls;

namespace Assets.ViewModel.Base.Controls
{
	public class HeaderResourcesContext : RefreshableContext
	{
		public readonly ResourcesContext Resources = new ResourcesContext();
		public readonly DoubleProperty SteelFilled = new DoubleProperty();
		public readonly DoubleProperty GoldFilled = new DoubleProperty();
		public readonly DoubleProperty MeatFilled = new DoubleProperty();
		public readonly BoolProperty IsExtended = new BoolProperty();

		protected override void OnEnabled()
		{
			// Each enable starts the header collapsed, whatever state it was left in.
			IsExtended.Set(false);
		}

		protected override void Subscribe(UserReadContext user)
		{
			Subscriber.EnableOnNormalized(user);
		}

		protected override void Refresh(UserReadContext user)
		{
			var resources = user.Resources.Raw;
			var resourceLimit = user.Resources.ResourcesLimit;

			// The first slot is fixed at 0, and the other three take the counts of
			// UpgradeBuilding, UpgradeTechnology1 and UpgradeTechnology2 packs, in that order.
			var additionalResources = new AdditionalResources(
				0,
				user.BlackMarket.GetPackItemsCount(BlackMarketPackType.UpgradeBuilding),
				user.BlackMarket.GetPackItemsCount(BlackMarketPackType.UpgradeTechnology1),
				user.BlackMarket.GetPackItemsCount(BlackMarketPackType.UpgradeTechnology2)
			);

			Resources.Set(user, resources, string.Empty, null, user.Skills.Points, additionalResources, null);

			// Each ratio is the current amount divided by its limit. The names pair Steel with
			// Titanite, Gold with Uranium and Meat with Money.
			SteelFilled.Set(resources.Titanite / resourceLimit.Titanite);
			GoldFilled.Set(resources.Uranium / resourceLimit.Uranium);
			MeatFilled.Set(resources.Money / resourceLimit.Money);
		}

		public void OnExtend()
		{
			// IsExtended is read here through its conversion to bool, and the negated value is
			// stored, so each call flips between collapsed and extended.
			IsExtended.Set(!IsExtended);
		}

		public void OnBank()
		{
			AppViewModel.Forms.Open(FormType.BankForm);
		}
	}
}
