/*
 * Ties PopupType.BuyAndUseItemPopup to BuyAndUseItemContext, taking its behavior from
 * CloseByTimerPopup.
 */
using Assets.ViewModel.Base.Popups.BuyAndUseItemPopup;
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Popups
{
	public class BuyAndUseItemPopup : CloseByTimerPopup<BuyAndUseItemContext>
	{
		public override Assets.ViewModel.Base.PopupType Type
		{
			get
			{
				return Assets.ViewModel.Base.PopupType.BuyAndUseItemPopup;
			}
		}
	}
}
