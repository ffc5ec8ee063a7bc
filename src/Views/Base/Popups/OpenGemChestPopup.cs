using Assets.Views.Base.Common;

namespace Assets.Views.Base.Popups
{
	/// <summary>
	/// The gem chest opening popup, bound to OpenGemChestPopupContext.
	/// </summary>
	public class OpenGemChestPopup : Popup<Assets.ViewModel.Base.Popups.OpenGemChestPopupContext>
	{
		public override Assets.ViewModel.Base.PopupType Type
		{
			get
			{
				return Assets.ViewModel.Base.PopupType.OpenGemChestPopup;
			}
		}
	}
}
