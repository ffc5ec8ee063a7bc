/*
 * Static artifact limits and prices: active artifacts per kind, storage sizes, temporary storage
 * lifetime in days and slot prices.
 */
using Assets.Model.Gameplay.Artifacts;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Static.Data
{
	public class StaticArtifactData
	{
		[Json("n")]
		public int ActiveArtifactsNumberByKind;

        [Json("t")]
		public int MaxTemporaryStorageSize;

        [Json("s")]
		public int MaxStorageSize;

        [Json("ts")]
		public double TemporaryStorageLiveDays;

        [Json("a")]
		public int MaxActiveArtifactsNumber;

        [Json("p")]
		public int StorageSlotGoldMoneyPrice;

        /// <summary>
        /// Friend counts per storage slot; FriendsNumberPerActiveSlot does the same for active
        /// slots.
        /// </summary>
        [Json("x")]
		public int[] FriendsNumberPerStorageSlot;

        [Json("y")]
		public int ActiveSlotGoldMoneyPrice;

        [Json("z")]
        public int[] FriendsNumberPerActiveSlot;
    }
}
