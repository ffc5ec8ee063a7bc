/*
 * Form view for the black market context, reporting FormType.BlackMarketForm. When opened, it
 * assigns the resource header view's context to Context.ResourceContext, so the form context
 * reaches the header's resource data.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Controls.Wizard;
using Assets.ViewModel.Controls.Wizard;
using Assets.ViewModel.Base.Forms.BlackMarket;
using Assets.Views.Base.Common;
using Assets.Views.Base.Controls;
using UnityEngine;
using Assets.Views.NGUI.Controls;
using Assets.ViewModel.Forms.BlackMarket;

namespace Assets.Views.Base.Forms
{
	public class BlackMarketForm: Form<BlackMarketContext>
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
