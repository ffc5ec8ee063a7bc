/*
 * Opens message boxes by packing the arguments into an AlertPopupContext.State and handing it to
 * AppViewModel.Alerts as an AlertPopup. The native variant works differently on a mobile runtime:
 * it passes button names to NativeDialogs and turns the pressed button's text back into a
 * DialogResult.
 */
using Assets.ViewModel.Popups;
using Assets.Views.Popups;

namespace Assets.ViewModel.Common.Navigation
{
	using System;
	using Assets.Model;
	using Assets.ViewModel.Base;
	using ButtonColor = Assets.ViewModel.Base.Popups.ButtonColor;

	public class DialogManager
	{
		/// <summary>
		/// This is the only overload that sets TimeoutMs. It passes no priority flag, so the box
		/// never jumps the modal queue.
		/// </summary>
		public void OpenMessageBox(string message, DialogResult buttons, bool isCancelable, Action<DialogResult> callback, string secondButtonText, int timeoutMs, string firstButtonText = null)
		{
			AppViewModel.Alerts.Open(PopupType.AlertPopup,
				new AlertPopupContext.State
				{
					Message = message,
					Buttons = buttons,
					IsCancellable = isCancelable,
					OnDialogResult = callback,
					SecondButtonText = secondButtonText,
					TimeoutMs = timeoutMs,
					FirstButtonText = firstButtonText
				});
		}

		/// <summary>
		/// A priority box goes ahead of the alerts already waiting behind a modal one. The later
		/// version's callers name the callback customAction, the first button buttonOkText and the
		/// colour color. restorePrevious is taken but not acted on: nothing keeps the closed
		/// popup's state.
		/// </summary>
		public void OpenMessageBox(string message, DialogResult buttons = DialogResult.Ok, bool isCancellable = true, Action<DialogResult> callback = null, string secondButtonText = null, string firstButtonText = null, bool priority = false, ButtonColor buttonColor = ButtonColor.Default,
			Action<DialogResult> customAction = null, ButtonColor color = ButtonColor.Default, string buttonOkText = null, bool restorePrevious = false)
		{
			// An explicit callback or firstButtonText wins over its alias. For example, if
			// callback is null and customAction is set, customAction becomes the result handler.
			callback = callback ?? customAction;
			firstButtonText = firstButtonText ?? buttonOkText;
			// color only counts while buttonColor is left at Default. If both are given,
			// buttonColor is used.
			if (buttonColor == ButtonColor.Default)
				buttonColor = color;
			AppViewModel.Alerts.Open(PopupType.AlertPopup,
				new AlertPopupContext.State
				{
					Message = message,
					Buttons = buttons,
					IsCancellable = isCancellable,
					OnDialogResult = callback,
					SecondButtonText = secondButtonText,
					FirstButtonText = firstButtonText,
					ButtonColor = buttonColor
				}, priority);
		}

		public void OpenNativeMessageBox(string caption, string message, DialogResult buttons = DialogResult.Ok, Action<DialogResult> onCloseCallback = null)
		{
			// Without a NativeDialogs instance the box is not shown and onCloseCallback is never
			// called.
			if (NativeDialogs.Instance == null)
			{
				UnityEngine.Debug.LogError("Instance of NativeDialogs is nil");
				return;
			}

			if (!NativeDialogs.Instance.IsMobileRuntime)
			{
				// Off mobile, the in-app alert is shown without the caption and cannot be
				// cancelled. With four arguments this call binds to the overload with defaults,
				// since the first overload has no default for timeoutMs.
				this.OpenMessageBox(message, buttons, false, onCloseCallback);
				return;
			}

			var buttonsName = AlertPopupContext.FetchButtonsName(buttons);
			// NativeDialogs reports the pressed button by its text. FetchResultByButtonText maps
			// that text back to the DialogResult the caller expects.
			NativeDialogs.Instance.ShowMessageBox(caption, message, buttonsName, false, delegate(string buttonText)
			{
				if (onCloseCallback != null)
				{
					onCloseCallback(AlertPopupContext.FetchResultByButtonText(buttonText));
				}
			});
		}
	}
}
