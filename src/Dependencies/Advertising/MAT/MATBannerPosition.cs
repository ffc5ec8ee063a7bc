namespace Assets.Dependencies.Advertising.MAT
{
	/*
	 * Constants defining the prominent window positions on the phone in which MAT banner can be displayed.
	 */
	public enum MATBannerPosition
	{
		/*
		 * Defines the bottom center of the window.
		 */
		BOTTOM_CENTER,

		/*
		 * Defined the top center of the window.
		 */
		TOP_CENTER
	}
}
