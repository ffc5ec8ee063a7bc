/*
 * Configures the black market form for Stormfall by choosing the context created for each tab and
 * by widening the header resource display on the proto-crystal tab.
 */
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Base.Forms.BlackMarket;
using Assets.ViewModel.Forms.BlackMarket;
using Assets.ViewModel.Base.Forms.BlackMarket.BlackCrystals;
using Assets.ViewModel.Forms.BlackMarket.Hospital;
namespace Assets.ViewModel.Stormfall.Forms.BlackMarket
{
	public class StormfallBlackMarketContext : BlackMarketBaseContext
	{
		public HeaderResourcesContext ResourceContext { get; set; }

		public StormfallBlackMarketContext()
		{
		}

		protected override void OnTabIndexChange()
		{
			// ResourceContext is assigned from outside and may be absent, so the extension is
			// applied only when one is set.
			if (ResourceContext != null)
				ResourceContext.IsExtended.Set(CurrentState.CategoryToOpen == Categories.ProtoCrystals);
		}

		protected override IBMTabContext CreateItemsTab()
		{
			return new StormfallItemsTabContext();
		}

		protected override IBMTabContext CreateTroopslTab()
		{
			return new BlackMarketTroopsContext();
		}

		protected override IBMTabContext CreateHospitalTab()
		{
			return new HospitalTabContext();
		}

		protected override IBMTabContext CreateProtoCrystalsTab()
		{
			return new BlackCrystalsContext();
		}

		protected override IBMTabContext CreateResourcesTab()
		{
			return new StormfallResourcesContext();
		}

		protected override IBMTabContext CreateHeroTab()
		{
			// Returns null, so no hero tab context is supplied here.
			return null;
		}
	}
}
