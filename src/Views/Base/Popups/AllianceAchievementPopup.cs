/*
 * Ties PopupType.AllianceAchievementPopup to a popup bound to AllianceAchievementPopupContext,
 * with no behavior of its own.
 */
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Popups
{
	public class AllianceAchievementPopup : Popup<Assets.ViewModel.Popups.AllianceAchievementPopupContext>
	{
		public override Assets.ViewModel.Base.PopupType Type
		{
			get
			{
				return Assets.ViewModel.Base.PopupType.AllianceAchievementPopup;
			}
		}
	}
}
