// Stand-in for the platform's native message box: there is no device, so boxes go to the alert popup.
using System;
using Assets.ViewModel.Base.Common.Navigation;

namespace Assets.ViewModel.Common.Navigation
{
	public class NativeDialogs : INativeDialogs
	{
		public static readonly NativeDialogs Instance = new NativeDialogs();

		public bool IsMobileRuntime
		{
			get { return false; }
		}

		public void ShowMessageBox(string caption, string message, string[] buttons, bool cancellable, Action<string> onClickAction)
		{
			UnityEngine.Debug.Log(caption + ": " + message);
		}
	}
}
