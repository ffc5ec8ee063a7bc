using Assets.ViewModel.Common.Contextes;

namespace Assets.ViewModel.Base.Popups
{
	/// <summary>
	/// Context of the popup a locked inventory slot opens (without a state); it closes like any popup.
	/// </summary>
	public class InventorySlotsUnlockPopupContext : PopupContext
	{
	}
}
