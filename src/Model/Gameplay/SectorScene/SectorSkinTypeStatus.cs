namespace Assets.Model.Gameplay.SectorScene
{
	/// <summary>
	/// Values of SectorSkinType.Status for skins that are not sold through BuySectorSkinCmd.
	/// </summary>
	public static class SectorSkinTypeStatus
	{
		// The numbers are this build's choice (no copy holds them), apart from SectorSkinTypeStatuses' 0..3.
		public const int Regular = 10;

		public const int Disabled = 11;
	}
}
