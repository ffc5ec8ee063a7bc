using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Popups
{
	/// <summary>
	/// An alert with a message and up to three buttons; each alert decides what its buttons and a
	/// cancel attempt (AlertPopup's back click) do. A cancel is allowed only when IsCancellable is set.
	/// </summary>
	public abstract class AlertBaseContext<TState> : PopupContext<TState>
		where TState : class
	{
		public readonly BoolProperty IsCancellable = new BoolProperty();
		public readonly StringProperty Message = new StringProperty();
		public readonly StringProperty FirstButtonText = new StringProperty();
		public readonly StringProperty SecondButtonText = new StringProperty();
		public readonly StringProperty ThirdButtonText = new StringProperty();

		public abstract void FirstButtonClickCallback();

		public abstract void SecondButtonClickCallback();

		public abstract void ThirdButtonClickCallback();

		public abstract void CancelAlert();
	}
}
