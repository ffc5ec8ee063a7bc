using Assets.Views.Base.Common;

namespace Assets.Views.Popups
{
	/// <summary>
	/// The skill info popup, bound to SkillInfoPopupContext.
	/// </summary>
	internal class SkillInfoPopup : Popup<Assets.ViewModel.Popups.SkillInfoPopupContext>
	{
		public override Assets.ViewModel.Base.PopupType Type
		{
			get
			{
				return Assets.ViewModel.Base.PopupType.SkillInfoPopup;
			}
		}
	}
}
