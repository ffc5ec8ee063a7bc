/*
 * Page for the black market form; when opened it hands the resource header's context to the page
 * context as ResourceContext.
 */
using Assets.ViewModel;
using Assets.ViewModel.Forms.BlackMarket;
using Assets.Views.Common;
using Assets.Views.Controls;
using Assets.Views.Base.Common;
using Assets.ViewModel.Base;

namespace Assets.Views.Forms
{
	public class BlackMarketForm : Page<BlackMarketContext>
	{
		public HeaderResourcesView ResourceHeader;

		public override FormType Type
		{
			get { return FormType.BlackMarketForm; }
		}

		protected override void OnOpened()
		{
			Context.ResourceContext = ResourceHeader.Context;
		}
	}
}
