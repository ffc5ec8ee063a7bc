using Assets.ViewModel.Base.Common.Contextes.Tabs;
using Assets.ViewModel.Base.Forms.BlackMarket;
using Assets.ViewModel.Base.Forms.MyItems;

namespace Assets.ViewModel.Stormfall.Forms.MyItems
{
	/// <summary>
	/// The game's owned-items form; of the tabs only the active items one exists in this build.
	/// </summary>
	public class StormfallMyItemsContext : MyItemsBaseContext
	{
		protected override ITabContext<Categories> CreateActiveTab()
		{
			return new ActiveItemsTabContext();
		}

		// The other tabs exist in no copy (the misc one needs shop states the model lacks); each
		// returns null and leaves its slot empty.
		protected override ITabContext<Categories> CreateMiscTab()
		{
			return null;
		}

		protected override ITabContext<Categories> CreateUnitsTab()
		{
			return null;
		}

		protected override ITabContext<Categories> CreateSectorTab()
		{
			return null;
		}

		protected override ITabContext<Categories> CreateResourcesTab()
		{
			return null;
		}
	}
}
