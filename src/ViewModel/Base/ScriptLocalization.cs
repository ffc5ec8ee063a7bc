namespace Assets.ViewModel.Base
{
	/// <summary>
	/// Localization terms by section, named as in code; each gives the key that the views
	/// localize (section, then the term's parts, joined by '-').
	/// </summary>
	public static class ScriptLocalization
	{
		public static class controls
		{
			public static string wizardPopup_blackMarketInfo
			{
				get { return "controls-wizardPopup-blackMarketInfo"; }
			}
		}
	}
}
