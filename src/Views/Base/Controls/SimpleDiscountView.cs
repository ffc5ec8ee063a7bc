/*
 * On enable, passes the configured discount type ids to its context. It can also pass one main
 * type.
 */
using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Quests;
using Assets.ViewModel.Base.Controls.Discounts;
using Assets.Views.Base.Common;
using Assets.Views.Common;

namespace Assets.Views.Base.Controls
{
	public class SimpleDiscountView : BaseView<DiscountSimpleContext>
	{
		[DiscountInt] public List<int> DiscountTypes;
		/// <summary>
		/// When true, MainType goes to the context. Otherwise null is passed, so no main type is
		/// chosen.
		/// </summary>
		public bool UseOnlyMainType = false;
		public StaticDiscountTypeId MainType = StaticDiscountTypeId.BlackMarket;
		
		#region Overrides of BaseView
		protected override void OnEnabled()
		{
			// Skipped when the context or the list is null.
			if( Context != null && DiscountTypes != null )
				Context.Set( DiscountTypes, UseOnlyMainType ? MainType : ( StaticDiscountTypeId? )null );
		}
		#endregion
	}
}
