/*
 * Static artifact limits and prices: active and storage slot counts, the temporary storage
 * lifetime in days, gold-money slot prices, and arrays of friend counts per storage slot and per
 * active slot. Values are only read from JSON.
 */
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Static.Data
{
    public class StaticArtifactData
    {
        [JsonAttribute("n")] public int ActiveArtifactsNumberByKind;
        [JsonAttribute("t")] public int MaxTemporaryStorageSize;
        [JsonAttribute("s")] public int MaxStorageSize;
        [JsonAttribute("ts")] public double TemporaryStorageLiveDays;
        [JsonAttribute("a")] public int MaxActiveArtifactsNumber;
        [JsonAttribute("p")] public int StorageSlotGoldMoneyPrice;
        [JsonAttribute("x")] public int[] FriendsNumberPerStorageSlot;
        [JsonAttribute("y")] public int ActiveSlotGoldMoneyPrice;
        [JsonAttribute("z")] public int[] FriendsNumberPerActiveSlot;

    }
}
