/*
 * Turns globally raised command errors into alert popups or native message boxes. Init attaches
 * handlers for game and auth command errors through StaticEvent.SubscribeAsyncOnMainThread. Both
 * handlers feed OnCommandError, which fills in a missing message, logs a warning and calls
 * ShowDialog. Game errors first close the current wizard when the model is active. A fault code of
 * 99 instead opens an alert whose button opens BuildSettings.UpdateUrl.
 */
using System;
using System.Reflection;
using Assets.Build;
using Assets.Model;
using Assets.Model.Common.Events;
using Assets.Model.Common.Localization;
using Assets.Model.Common.Logging;
using Assets.Model.Network.GameServer;
using Assets.Model.Network.GameServer.Dto;
using Assets.Model.Network.GameServer.Utils;
using Assets.ViewModel.Common.Navigation;
using Assets.ViewModel.Popups;
using UnityEngine;
using Assets.Dependencies.Logging;
using Assets.ViewModel.Base;

namespace Assets.ViewModel.Common
{
	internal static class ErrorPopupManager
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		static Action<DialogResult> _ben;

		public static void Init()
		{
			StaticEvent.SubscribeAsyncOnMainThread<GlobalEventGameCmdError>("GameErrorsManager.OnGameCommandError", OnGameCommandError);
			StaticEvent.SubscribeAsyncOnMainThread<GlobalEventAuthCmdError>("GameErrorsManager.OnAuthCommandError", OnAuthCommandError);
		}

		private static void OnAuthCommandError(GlobalEventAuthCmdError e)
		{
			OnCommandError(e.Tag, e.FaultDto, e);
		}

		private static void OnGameCommandError(GlobalEventGameCmdError e)
		{
			if (AppModel.IsActive) AppViewModel.MainScene.Context.Wizard.DisableCurrentWizard();

			var faultDto = e.FaultDto;
			if (faultDto != null && faultDto.Code == 99)
			{
				// Принудительное обновление игры до актуальной версии 
				AppViewModel.ErrorAlerts.OpenSync(PopupType.AlertPopup, new AlertPopupContext.State
				{
					Message = e.Message.MainMessage,
					Steps = e.Message.StepsMessage,
					Buttons = DialogResult.Ok,
					OnDialogResult = result => Application.OpenURL(BuildSettings.UpdateUrl)
				});
				return;
			}

			OnCommandError(e.Tag, faultDto, e);
		}

		private static void OnCommandError(string tag, FaultDto faultDto, GlobalEventCmdError e)
		{
			// Message fallback order: the existing main message, then the fault's message, then
			// the localized unknown-error text, then a fixed English string when Localize returns
			// null.
			if (string.IsNullOrEmpty(e.Message.MainMessage))
			{
				if (faultDto != null) e.Message.MainMessage = faultDto.Message;

				if (string.IsNullOrEmpty(e.Message.MainMessage))
					e.Message.MainMessage = Localizer.Instance.Localize("model-logic-errorManager-unknown") ?? "Unknown error. Please, try again";
			}

			// The fault is appended to the log line only when it is present.
			if (faultDto == null)
				Log.WarnFormat("{0}: {1}", tag, e.Message.MainMessage);
			else
				Log.WarnFormat("{0}: {1}\nFaultDto - {2}", tag, e.Message.MainMessage, faultDto);

			ShowDialog(e.NativePopup, e.Message, e.Buttons, e.ResultProcessingAction, e.TimeoutMs);
		}

		private static void ShowDialog(bool native, CmdErrorMessage messages, DialogResult buttons, Action<DialogResult> action, int timeoutMs)
		{
			// The native box always shows just the Ok button and the main message, whatever
			// buttons, steps or exception text the error carries.
			if (native)
			{
				string tittle = Localizer.Instance.Localize("model-logic-errorManager-nativePopupCaption");
				DialogManager dialogsService = AppViewModel.Dialogs;
				// Wraps the caller's action so that a null action is skipped rather than invoked.
				Action<DialogResult> actionDialogResult = result => { if (action != null) action(result); };
				dialogsService.OpenNativeMessageBox(tittle, messages.MainMessage, DialogResult.Ok, actionDialogResult);
			}
			else
			{
				// The in-game alert carries every message part, the requested buttons and the
				// timeout.
				AppViewModel.ErrorAlerts.OpenSync(PopupType.AlertPopup, new AlertPopupContext.State
				{
					Message = messages.MainMessage,
					ErrorData = messages.ExceptionMessage,
					Steps = messages.StepsMessage,
					Buttons = buttons,
					OnDialogResult = result => { if (action != null) action(result); },
					TimeoutMs = timeoutMs,
				});
			}
		}
	}
}
