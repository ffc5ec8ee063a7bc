using Assets.ViewModel.Base.Common.Contextes.Tabs;
using Assets.ViewModel.Base.Forms.BlackMarket;
using Assets.ViewModel.Base.Forms.MyItems;

namespace Assets.ViewModel.Stormfall.Forms.MyItems
{
    /// <summary>
    /// The game's my items form: the active items and the misc items. The units, sector and
    /// resources tabs are left empty, as the base form allows.
    /// </summary>
    public class StormfallMyItemsContext : MyItemsBaseContext
    {
        protected override ITabContext<Categories> CreateMiscTab()
        {
            return new MiscTabExtendedContext();
        }

        protected override ITabContext<Categories> CreateUnitsTab()
        {
            return null;
        }

        protected override ITabContext<Categories> CreateSectorTab()
        {
            return null;
        }

        protected override ITabContext<Categories> CreateActiveTab()
        {
            return new ActiveItemsTabContext();
        }

        protected override ITabContext<Categories> CreateResourcesTab()
        {
            return null;
        }
    }
}
