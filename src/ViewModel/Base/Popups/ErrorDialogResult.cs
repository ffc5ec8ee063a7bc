using System;

namespace Assets.ViewModel.Base.Popups
{
	/// <summary>
	/// The buttons of an error dialog, one flag each; a dialog shows the flags it is given in this
	/// order (DialogHelper.FetchButtons), and the one pressed comes back as its result.
	/// </summary>
	[Flags]
	public enum ErrorDialogResult
	{
		Yes = 0x01,
		No = 0x02,
		Continue = 0x04,
		Retry = 0x08,
		Abort = 0x10,
		Relogin = 0x20,
		Support = 0x40,
		LogOut = 0x80,
		Download = 0x100,
		Ok = 0x200
	}
}
