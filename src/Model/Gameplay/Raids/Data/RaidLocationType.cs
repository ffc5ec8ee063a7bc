using Assets.Model.Common.Localization;
using Assets.Model.Gameplay.Map;
using Assets.Model.Gameplay.Static;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Raids.Data
{
	/// <summary>
	/// RaidLocationType contains all the static data about the raid location
	/// </summary>
	public class RaidLocationType
	{
		[Json("i")] 
		public RaidLocationTypeId Id;

		[Json("n")]
		public LocalizedText Name;

		[Json("d")]
		public LocalizedText Description;

		[Json("k")]
		public RaidLocationKindId KindId;

		[Json("p")]
		public string PictureUrl;

        /// <summary>
        /// Size of the location in map cells along each axis.
        /// </summary>
        [Json("sx")]
        public int SizeX;

        [Json("sy")]
        public int SizeY;
	}
}
