namespace Assets.ViewModel.Base.Popups
{
	/// <summary>
	/// The colour of a dialog's choice button; Default keeps the popup's own colour.
	/// </summary>
	public enum ButtonColor
	{
		Default,
		Red
	}
}
