using Assets.ViewModel.Common.Contextes;

namespace Assets.ViewModel.Base.Popups
{
	/// <summary>
	/// Context of the gem activation popup; it closes like any popup.
	/// </summary>
	public class ActivateGemPopupContext : PopupContext
	{
	}
}
