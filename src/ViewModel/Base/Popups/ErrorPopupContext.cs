/*
 * Shows an error dialog described by State. Set copies the texts and the error type into bindable
 * properties and builds one button for each result that DialogHelper.FetchButtons derives from the
 * State.Buttons flags. A button click closes the popup and then passes the chosen result to
 * State.OnDialogResult.
 */
using System;
using System.Collections.Generic;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;

namespace Assets.ViewModel.Base.Popups
{
	public class ErrorPopupContext : PopupContext<ErrorPopupContext.State>
	{
		private enum TextContentType
		{
			WithoutCaption = 0,
			WithCaption = 1
		}

		public readonly Collection<ErrorPopupButtonContext> Buttons = new Collection<ErrorPopupButtonContext>();
		public readonly StringProperty Message = new StringProperty();
		public readonly StringProperty ErrorData = new StringProperty();
		public readonly StringProperty Caption = new StringProperty();
		public readonly IntProperty ErrorTypeId = new IntProperty();
		public readonly IntProperty TextContentTypeId = new IntProperty();

		private ErrorDialogResult[] _currentButtons;

		protected override void Set()
		{
			Caption.Set(CurrentState.Caption);
			ErrorData.Set(CurrentState.ErrorData);
			Message.Set(CurrentState.Message);
			ErrorTypeId.Set((int)CurrentState.ErrorMessageType);
			SetupButtons(CurrentState.Buttons);
			TextContentTypeId.Set((int) GetTextContentType(CurrentState.Caption));
		}

		private TextContentType GetTextContentType(string captionText)
		{
			// Only an exact empty string selects WithoutCaption. A null caption is not equal to
			// string.Empty, so it yields WithCaption.
			return captionText == string.Empty ? TextContentType.WithoutCaption : TextContentType.WithCaption;
		}

		private void SetupButtons(ErrorDialogResult buttons)
		{
			// The returned array is kept in a field, and its order sets the button order.
			_currentButtons = DialogHelper.FetchButtons(buttons);

			var buttonsList = new List<ErrorPopupButtonContext>();

			for (var i = 0; i < _currentButtons.Length; i++)
			{
				var result = _currentButtons[i];
				var errorPopupButtonContext = new ErrorPopupButtonContext();
				// Index 0 becomes Recommended and every later button becomes Regular. With three
				// results, index 0 is Recommended and indexes 1 and 2 are Regular.
				var buttonType = (i != 0) ? ButtonState.Regular : ButtonState.Recommended;
				// Every button receives the same State.TimeoutMs.
				errorPopupButtonContext.Set(buttonType, result, CurrentState.TimeoutMs);
				errorPopupButtonContext.OnClick += PerfomDialogResult;
				buttonsList.Add(errorPopupButtonContext);
			}

			Buttons.Set(buttonsList);
		}

		private void TryClose()
		{
			Close(true);
		}

		protected void RaiseDialogResultEvent(ErrorDialogResult result)
		{
			// The callback is optional, and a null callback is skipped.
			if (CurrentState.OnDialogResult != null)
			{
				CurrentState.OnDialogResult(result);
			}
		}

		private void PerfomDialogResult(ErrorDialogResult dialogResult)
		{
			// The popup is closed before the callback runs, so the callback sees it already
			// closed.
			TryClose();
			RaiseDialogResultEvent(dialogResult);
		}

		public class State
		{
			public string Message;
			public string ErrorData;
			public string Caption;
			public ErrorDialogResult Buttons;
			public Action<ErrorDialogResult> OnDialogResult;
			public ErrorType ErrorMessageType;
			public int TimeoutMs;
		}
	}
}
