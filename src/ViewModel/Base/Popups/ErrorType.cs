namespace Assets.ViewModel.Base.Popups
{
	/// <summary>
	/// The kind of an error message; the error popup passes its number to the view
	/// (ErrorPopupContext.ErrorTypeId). No caller sets another kind than the default.
	/// </summary>
	public enum ErrorType
	{
		Default
	}
}
