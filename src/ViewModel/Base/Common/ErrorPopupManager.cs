/*
 * Turns command-error events into error dialogs. Init must run first: it subscribes the two
 * handlers to game-command and auth-command error events, dispatched on the main thread. Game
 * errors first raise ErrorOccured. A game fault with the update-needed code opens a download
 * popup. Every other error, auth or game, goes through OnCommandError, which fills in a missing
 * message, logs a warning and then hands the message parts to ShowDialog.
 */
namespace Assets.ViewModel.Base.Common
{
	using System;
	using System.Reflection;

	using Dependencies.Logging;

	using Model.Base;
	using Model.Common.Events;
	using Model.Common.Localization;
	using Model.Network.GameServer.Dto;
	using Model.Base.Network.GameServer.Utils;

	using ViewModel.Base.Popups;

	internal static class ErrorPopupManager
	{
		/// <summary>
		/// Raised only for game-command errors, before any popup opens; auth errors never raise it.
		/// </summary>
		public static event Action ErrorOccured;

		/// <summary>
		/// A game fault with this code means the client must be updated.
		/// </summary>
		private const int FaultCodeUpdateNeeded = 99;

		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public static void Init()
		{
			StaticEvent.SubscribeAsyncOnMainThread<GlobalEventGameCmdError>(
				"ErrorPopupManager.OnGameCommandError",
				OnGameCommandError);

			StaticEvent.SubscribeAsyncOnMainThread<GlobalEventAuthCmdError>(
				"ErrorPopupManager.OnAuthCommandError",
				OnAuthCommandError);
		}

		/// <summary>
		/// Auth errors skip ErrorOccured and the update-code check.
		/// </summary>
		private static void OnAuthCommandError(GlobalEventAuthCmdError e)
		{
			OnCommandError(e.Tag, e.FaultDto, e);
		}

		private static void OnGameCommandError(GlobalEventGameCmdError e)
		{
			if (ErrorOccured != null)
			{
				ErrorOccured();
			}

			var fault = e.FaultDto;
			if(fault != null && fault.Code == FaultCodeUpdateNeeded)
			{
				// This popup is opened directly, so OnCommandError's message fallback and warning
				// log do not run for it.
				AppViewModel.ErrorAlerts.OpenSync(
					PopupType.ErrorPopup, 
					new ErrorPopupContext.State
					{
						Message = e.Message.MainMessage, 
						Caption = e.Message.Caption, 
						Buttons = ErrorDialogResult.Download, 
						OnDialogResult = result => {
							// Whatever result the popup reports, the update URL is opened.
							UnityEngine.Application.OpenURL(Assets.Build.BuildSettings.UpdateUrl); 
						}
					});
			}
			else
			{
				OnCommandError(e.Tag, fault, e);
			}
		}

		private static void OnCommandError(string tag, FaultDto faultDto, GlobalEventCmdError e)
		{
			// Fallback order for an empty main message is the fault's message, then the localized
			// unknown-error text, then the English literal. The chosen text is written back into
			// the event's message object.
			if (string.IsNullOrEmpty(e.Message.MainMessage))
			{
				if (faultDto != null)
				{
					e.Message.MainMessage = faultDto.Message;
				}

				if(string.IsNullOrEmpty(e.Message.MainMessage))
				{
					e.Message.MainMessage = Localizer.Instance.Localize("model-logic-errorManager-unknown") ?? 
						"Unknown error. Please, try again";
				}
			}

			if (faultDto == null)
			{
				Log.WarnFormat("{0}: {1}", tag, e.Message.MainMessage);
			}
			else
			{
				Log.WarnFormat("{0}: {1}\nFaultDto - {2}", tag, e.Message.MainMessage, faultDto.ToString());
			}

			ShowDialog(e.NativePopup, e.Message, e.Buttons, e.ResultProcessingAction, e.TimeoutMs);
		}

		private static void ShowDialog(bool native, CmdErrorMessage messages,
			ErrorDialogResult buttons, Action<ErrorDialogResult> action, int timeoutMs)
		{
			// A native box shows only a localized caption and the main message. The in-game popup
			// also carries the caption, exception text, message type and timeout.
			if (native)
			{
				string caption = Localizer.Instance.Localize("model-logic-errorManager-nativePopupCaption");

				AppViewModel.Dialogs.OpenNativeMessageBox(caption, messages.MainMessage, buttons, action);
			}
			else
			{
				AppViewModel.ErrorAlerts.OpenSync(
					PopupType.ErrorPopup, 
					new ErrorPopupContext.State
					{
						Message = messages.MainMessage,
						Caption = messages.Caption,
						ErrorData = messages.ExceptionMessage,
						ErrorMessageType = messages.ErrorMessageType,
						Buttons = buttons,
						OnDialogResult = action,
						TimeoutMs = timeoutMs
					});
			}
		}
	}
}
