/*
 * Concrete black-market form that supplies the extended items, troops and resources tabs, plus the
 * hospital and hero tabs.
 */
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.ViewModel.Forms.BlackMarket.Hospital;

namespace Assets.ViewModel.Base.Forms.BlackMarket
{
	public class BlackMarketExtendedContext : BlackMarketBaseContext
	{
		protected override IBMTabContext CreateItemsTab()
		{
			return new ItemsTabExtendedContext();
		}

		protected override IBMTabContext CreateTroopslTab()
		{
			return new BlackMarketTroopsExtendedContext();
		}

		protected override IBMTabContext CreateHospitalTab()
		{
			return new HospitalTabContext();
		}

		protected override IBMTabContext CreateProtoCrystalsTab()
		{
			// This form has no proto-crystal tab; the base constructor leaves that slot empty.
			return null;
		}

		protected override IBMTabContext CreateResourcesTab()
		{
			return new BlackMarketResourcesExtendedContext();
		}

		protected override IBMTabContext CreateHeroTab()
		{
			return new BlackMarketHeroContext();
		}
	}
}
