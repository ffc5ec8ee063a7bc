/*
 * Drives one button of an error dialog. Its text comes from the dialog result, and buttons listed
 * in DialogHelper.ButtonsWithTimer can be locked for a timeout. While locked, the button shows as
 * disabled with a seconds countdown appended, and Click ignores presses. A threading timer fires
 * once a second, queues UpdateButton onto the main thread event queue, and stops after the unlock
 * time has passed.
 */
using System;
using System.Threading;
using Assets.Dependencies.Utility;
using Assets.Model;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Base.Popups;
using Assets.ViewModel.Popups;
using Assets.Model.Common.Events;


namespace Assets.ViewModel.Base.Controls
{
	public class ErrorPopupButtonContext : SimpleContext
	{
		public readonly StringProperty Text = new StringProperty();
		public readonly IntProperty StateId = new IntProperty();

		public Action<ErrorDialogResult> OnClick;

		private ErrorDialogResult _errorDialogResult;
		private DateTime? _allowTime;
		private Timer _timer;
		private string _text;
		private bool _canContainTimer;
		private ButtonState _buttonState;

		public void Set(ButtonState state, ErrorDialogResult errorDialogResult, int timeoutMs)
		{
			_text = DialogHelper.FetchButtonTextByResult(errorDialogResult);
			_errorDialogResult = errorDialogResult;
			_canContainTimer = DialogHelper.ButtonsWithTimer.Contains(errorDialogResult);
			_buttonState = state;

			if (_canContainTimer)
				SetTimeout(timeoutMs);

			UpdateButton();
		}

		private void UpdateButton()
		{
			Text.Set(!_canContainTimer ? _text : GetButtonTextWithTimer());
			StateId.Set((int) GetButtonState());
		}

		private void SetTimeout(int timeoutMs)
		{
			if (timeoutMs <= 0)
				return;

			_allowTime = DateTime.UtcNow.AddMilliseconds(timeoutMs);

			_timer = new Timer(o =>
			{
				// The update is queued instead of run here because System.Threading.Timer
				// callbacks run on a thread-pool thread.
				AppModel.MainThread.EventQueue.Enqueue("ErrorPopupContext.Timer", UpdateButton);
				// One tick still runs after the unlock time, so its queued update removes the
				// countdown and restores the button state.
				if (DateTime.UtcNow <= _allowTime.Value)
				{
					_timer.Change(1000, Timeout.Infinite);
				}
				else
				{
					_timer.Dispose();
					_timer = null;
				}
			}, null, 1000, Timeout.Infinite);
		}

		private ButtonState GetButtonState()
		{
			return _allowTime != null && _allowTime > DateTime.UtcNow ? ButtonState.Disabled : _buttonState;
		}

		private string GetButtonTextWithTimer()
		{
			string textTimer = null;

			if (_allowTime != null && _allowTime > DateTime.UtcNow)
			{
				// TimeSpan.Seconds is the seconds component only, so 2.7 s remaining shows "
				// (2s)".
				textTimer = String.Format(" ({0}s)", (_allowTime.Value - DateTime.UtcNow).Seconds);
			}

			return _text + textTimer;
		}

		public void Click()
		{
			// The check uses the displayed StateId, so presses are ignored until UpdateButton has
			// re-enabled the button.
			if (OnClick != null && StateId.Value != (int) ButtonState.Disabled)
				OnClick(_errorDialogResult);
		}
	}
}
