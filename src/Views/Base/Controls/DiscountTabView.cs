/*
 * Each time this view is enabled, it sends the discount type ids set on the component to its
 * context. This refreshes the tab's data.
 */
using System.Collections.Generic;
using Assets.Views.Base.Common;
using Assets.ViewModel.Base.Controls.Discounts;
using Assets.Model.Base.Gameplay.Quests;
using Assets.Views.Common;

namespace Assets.Views.Base.Controls
{
	public class DiscountTabView : BaseView<DiscountTabContext>
	{
		[DiscountInt] public List<int> DiscountTypes;
		
		#region Overrides of BaseView
		protected override void OnEnabled()
		{
			// Nothing is sent when there is no context or no list. An empty list is still passed
			// through.
			if( Context != null && DiscountTypes != null )
				Context.Set( DiscountTypes );
		}
		#endregion
	}
}
