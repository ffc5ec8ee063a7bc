/*
 * Registers as PopupType.ConstructionWorkerPopup, bound to ConstructionWorkerPopupContext, adding
 * nothing else.
 */
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Popups
{
	public class ConstructionWorkersPopup : Popup<Assets.ViewModel.Base.Popups.ConstructionWorkerPopupContext>
	{
		public override Assets.ViewModel.Base.PopupType Type
		{
			get
			{
				return Assets.ViewModel.Base.PopupType.ConstructionWorkerPopup;
			}
		}
	}
}
