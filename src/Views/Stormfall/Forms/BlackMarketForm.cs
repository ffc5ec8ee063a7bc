/*
 * Form bound to a StormfallBlackMarketContext, identified as FormType.BlackMarketForm, with a
 * ResourceHeader field for a header resources view.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Stormfall.Forms.BlackMarket;
using Assets.Views.Base.Common;
using Assets.Views.NGUI.Controls;

namespace Assets.Views.Stormfall.Forms
{
    public class BlackMarketForm : Form<StormfallBlackMarketContext>
    {
        public HeaderResourcesView ResourceHeader;

        public override FormType Type
        {
            get { return FormType.BlackMarketForm; }
        }
    }
}
