/*
 * Ties PopupType.ConstructionAvailabilityPopup to a popup bound to
 * ConstructionAvailabilityContext, with no behavior beyond the base Popup.
 */
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Popups
{
	public class ConstructionAvailabilityPopup : Popup<Assets.ViewModel.Base.Popups.ConstructionAvailabilityContext>
	{
		public override Assets.ViewModel.Base.PopupType Type
		{
			get
			{
				return Assets.ViewModel.Base.PopupType.ConstructionAvailabilityPopup;
			}
		}
	}
}
