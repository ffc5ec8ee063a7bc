/*
 * Maps dialog result flags to localized button captions and back, for both plain and error
 * dialogs. Two dictionaries keyed by the enum's integer value hold the captions. FetchButtons and
 * the text-to-result lookups refill them on every call, so the text-by-result methods return bare
 * enum names until one of those has run. A flag mask is split into the individual enum values it
 * shares bits with. That gives the button list, and FetchButtonsName turns it into captions in the
 * order Enum.GetValues yields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Common.Localization;
using Assets.ViewModel.Base.Popups;
using Assets.ViewModel.Popups;

namespace Assets.ViewModel.Base.Common.Misc
{
	public static class DialogHelper
	{
		private static readonly Dictionary<int, string> DialogButtonsText = new Dictionary<int, string>();
		private static readonly Dictionary<int, string> ErrorDialogButtonsText = new Dictionary<int, string>();

		public static readonly ErrorDialogResult[] ButtonsWithTimer = new ErrorDialogResult[] { ErrorDialogResult.Retry, ErrorDialogResult.Relogin };

		private static void FillButtonsTextDictionary()
		{
			AddButtonText(DialogResult.Ok, "global-app_ok");
			AddButtonText(DialogResult.Cancel, "global-app_cancel");
			AddButtonText(DialogResult.Yes, "global-app_yes");
			AddButtonText(DialogResult.No, "global-app_no");
		}

		private static void FillErrorButtonsTextDictionary()
		{
			AddButtonText(ErrorDialogResult.Yes, "global-app_yes");
			AddButtonText(ErrorDialogResult.No, "global-app_no");
			AddButtonText(ErrorDialogResult.Continue, "global-app_continue");
			AddButtonText(ErrorDialogResult.Retry, "global-app_retry");
			AddButtonText(ErrorDialogResult.Abort, "global-app_abort");
			AddButtonText(ErrorDialogResult.Relogin, "global-app_relogin");
			AddButtonText(ErrorDialogResult.Support, "forms-login-support");
			AddButtonText(ErrorDialogResult.LogOut, "global-app_logoff");
			AddButtonText(ErrorDialogResult.Download, "global-app_download");
			AddButtonText(ErrorDialogResult.Ok, "global-app_ok");
		}

		/// <summary>
		/// Falls back to the enum name when the key localizes to null or empty, so a stored caption
		/// is never empty. Indexer assignment lets repeated refills overwrite entries instead of
		/// failing on duplicate keys.
		/// </summary>
		private static void AddButtonText(DialogResult target, string key)
		{
			var localized = Localizer.SafeLocalize(key);
			if (string.IsNullOrEmpty(localized))
			{
				localized = target.ToString();
			}

			DialogButtonsText[(int)target] = localized;
		}

		private static void AddButtonText(ErrorDialogResult target, string key)
		{
			var localized = Localizer.SafeLocalize(key);
			if (string.IsNullOrEmpty(localized))
			{
				localized = target.ToString();
			}

			ErrorDialogButtonsText[(int)target] = localized;
		}

		public static string FetchButtonTextByResult(DialogResult result)
		{
			string value;
			return DialogButtonsText.TryGetValue((int) result, out value) ? value : result.ToString();
		}

		public static string FetchButtonTextByResult(ErrorDialogResult result)
		{
			string value;
			return ErrorDialogButtonsText.TryGetValue((int) result, out value) ? value : result.ToString();
		}

		/// <summary>
		/// Refills the captions before filtering. A filter of Yes | No yields exactly those two
		/// results.
		/// </summary>
		public static DialogResult[] FetchButtons(DialogResult filter)
		{
			FillButtonsTextDictionary();
			var filteredItems = Filter(Enum.GetValues(typeof(DialogResult)), (int)filter);

			var buttons = new DialogResult[filteredItems.Count];
			for (var i = 0; i < buttons.Length; i++)
			{
				buttons[i] = (DialogResult)filteredItems[i];
			}

			return buttons;
		}

		public static ErrorDialogResult[] FetchButtons(ErrorDialogResult filter)
		{
			FillErrorButtonsTextDictionary();
			var filteredItems = Filter(Enum.GetValues(typeof(ErrorDialogResult)), (int)filter);

			var buttons = new ErrorDialogResult[filteredItems.Count];
			for (var i = 0; i < buttons.Length; i++)
			{
				buttons[i] = (ErrorDialogResult)filteredItems[i];
			}

			return buttons;
		}

		/// <summary>
		/// Keeps each enum value that shares at least one bit with the mask. A zero-valued member
		/// never matches, and a composite member is kept if any of its bits overlap. The test is
		/// strictly greater than zero, so an AND result with the sign bit set is skipped.
		/// </summary>
		private static List<int> Filter(Array arr, int filter)
		{
			var itemsCount = new List<int>(arr.Length);
			foreach (int flagOverlapping in arr)
			{
				if ((filter & flagOverlapping) > 0)
				{
					itemsCount.Add(flagOverlapping);
				}
			}
			return itemsCount;
		}

		public static DialogResult FetchDialogResultByButtonText(string buttonText)
		{
			FillButtonsTextDictionary();
			// ContainsValue compares exactly, while the following search ignores case. Text that
			// matches no caption becomes Cancel.
			return (DialogResult)(DialogButtonsText.ContainsValue(buttonText) ? DialogButtonsText.First(x => String.Compare(x.Value, buttonText, StringComparison.OrdinalIgnoreCase) == 0).Key :
				(int)DialogResult.Cancel);
		}

		public static ErrorDialogResult FetchErrorDialogResultByButtonText(string buttonText)
		{
			FillErrorButtonsTextDictionary();
			// Same lookup for error dialogs, except unmatched text becomes Abort.
			return (ErrorDialogResult)(ErrorDialogButtonsText.ContainsValue(buttonText) ? ErrorDialogButtonsText.First(x => String.Compare(x.Value, buttonText, StringComparison.OrdinalIgnoreCase) == 0).Key :
				(int)ErrorDialogResult.Abort);
		}

		/// <summary>
		/// Produces one caption per matched flag, in the same order as FetchButtons, read from the
		/// dictionary that FetchButtons has just refilled.
		/// </summary>
		public static string[] FetchButtonsName(DialogResult buttons)
		{
			var buttonsResult = FetchButtons(buttons);
			var strings = new string[buttonsResult.Length];
			for (int i = 0; i < strings.Length; i++)
			{
				strings[i] = FetchButtonTextByResult(buttonsResult[i]);
			}

			return strings;
		}

		public static string[] FetchButtonsName(ErrorDialogResult buttons)
		{
			var buttonsResult = FetchButtons(buttons);
			var strings = new string[buttonsResult.Length];
			for (int i = 0; i < strings.Length; i++)
			{
				strings[i] = FetchButtonTextByResult(buttonsResult[i]);
			}

			return strings;
		}
	}
}
