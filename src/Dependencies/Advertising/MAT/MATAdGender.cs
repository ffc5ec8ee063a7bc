namespace Assets.Dependencies.Advertising.MAT
{
    /// <summary>
    /// Values are fixed explicitly, so their order must stay as it is.
    /// </summary>
    public enum MATAdGender
	{
		/*
		 * Indicates that the gender of the user that uses your app is not known.
		 */
		UNKNOWN = 0,
		/*
		 * Indicates that the gender of the user that uses your app is male.
		 */
		MALE = 1,
		/*
		 * Indicates that the gender of the user that uses your app is female.
		 */
		FEMALE = 2
	}
}
