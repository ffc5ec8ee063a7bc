/*
 * Internal modal popup bound to BlueLightPopupContext and registered as PopupType.BlueLightPopup,
 * with no further behavior.
 */
using Assets.ViewModel.Base.Popups;
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Popups
{
	internal class BlueLightPopup : Popup<BlueLightPopupContext>
	{
		public override Assets.ViewModel.Base.PopupType Type
		{
			get
			{
				return Assets.ViewModel.Base.PopupType.BlueLightPopup;
			}
		}

		public override bool IsModal
		{
			get
			{
				return true;
			}
		}
	}
}
