namespace Assets.ViewModel.Base.Popups
{
	/// <summary>
	/// How the missing-resources popup (MiniBankMissingResourcesContext) describes a shortfall:
	/// Normal gives the full texts and never lists resource packs; the other two give the short texts
	/// and list the packs on offer.
	/// </summary>
	public enum MissingResourcesMode
	{
		Normal,
		ResourcesPacksOffers,
		VariaResourcesInfo
	}
}
