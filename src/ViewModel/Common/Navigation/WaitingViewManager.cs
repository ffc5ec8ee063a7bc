/*
 * Combines two blocking states, one pushed by UserEditCmdQueue and one set by callers, and shows
 * or hides the main scene's waiting view on the main thread to match the stronger one. Clicker
 * actions run at once while the queue is unblocked, else they wait until the combined state
 * becomes Unblocked.
 */
using System;
using Assets.Model;
using Assets.Model.Network.GameServer;

namespace Assets.ViewModel.Common.Navigation
{
	public class WaitingViewManager
	{
		private UserEditState _queueState;
		private UserEditState _customState;
		private Action _clickerCallback;

		public WaitingViewManager()
		{
			UserEditCmdQueue.StateChanged += OnUserEditCmdQueueStateChanged;
		}

		public void DoClickerAction(Action action)
		{
			if (action == null)
			{
				throw new ArgumentNullException("action");
			}

			// Only the queue's state is checked here; the caller-set state does not delay the
			// action.
			if (_queueState == UserEditState.Unblocked)
			{
				action();
				return;
			}
			// Waiting actions pile up in one delegate and run in the order they were added.
			_clickerCallback += action;
		}

		public void SetWaitingView(UserEditState state)
		{
			OnCustomStateChanged(state);
		}

		public void Reset()
		{
			_queueState = UserEditState.Unblocked;
			// No view update follows, and waiting clicker actions are kept.
			_customState = UserEditState.Unblocked;
		}

		private void OnCustomStateChanged(UserEditState state)
		{
			_customState = state;
			OnStateChanged();
		}

		private void OnUserEditCmdQueueStateChanged(UserEditState state)
		{
			_queueState = state;
			OnStateChanged();
		}

		private void OnStateChanged()
		{
			// Whichever of the two states has the larger enum value wins, so the stronger block
			// overrides the weaker one.
			switch ((UserEditState)Math.Max((int)_queueState, (int)_customState))
			{
				case UserEditState.Blocked:
					AppModel.MainThread.DispatchOrEnqueue("WaitingViewManager.ShowWating", ShowWaiting);
					break;
				case UserEditState.ClickersBlocked:
					// The view hides, but clicker actions keep waiting until the state is
					// Unblocked.
					AppModel.MainThread.DispatchOrEnqueue("WaitingViewManager.HideWating", HideWaiting);
					break;
				case UserEditState.Unblocked:
					var current = _clickerCallback;
					if (current != null)
					{
						// The field is cleared before dispatch, so actions added from now on wait
						// for the next unblock.
						_clickerCallback = null;
                        AppModel.MainThread.DispatchOrEnqueue("WaitingViewManager.HideWating+Callback", () =>
						{
							HideWaiting();
							current();
						});
					} else
						AppModel.MainThread.DispatchOrEnqueue("WaitingViewManager.HideWating", HideWaiting);
					break;
			}
		}

		private static void ShowWaiting()
		{
			AppViewModel.MainScene.ShowWaitingView();
		}

		private static void HideWaiting()
		{
			AppViewModel.MainScene.HideWaitingView();
		}
	}
}
