using Assets.ViewModel.Common.Contextes;

namespace Assets.ViewModel.Base.Common.Navigation
{
	/// <summary>
	/// Context of a popup whose state carries a deadline; its view (CloseByTimerPopup) closes it
	/// once the server time reaches the deadline.
	/// </summary>
	public abstract class CloseByTimerPopupContext<TState> : PopupContext<TState>
		where TState : class, IDeadlineState
	{
	}

	/// <summary>
	/// The same, for a popup that refreshes from the user's data.
	/// </summary>
	public abstract class CloseByTimerPopupContextRefreshable<TState> : PopupContextRefreshable<TState>
		where TState : class, IDeadlineState
	{
	}
}
