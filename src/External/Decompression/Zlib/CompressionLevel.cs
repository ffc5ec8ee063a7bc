/*
 * Zlib compression levels 0 to 9; None, BestSpeed, Default and BestCompression are aliases of
 * Level0, Level1, Level6 and Level9.
 */
namespace External.Decompression.Zlib
{
    public enum CompressionLevel
    {
        None = 0,
        BestSpeed = 1,
        Default = 6,
        BestCompression = 9,
        Level0 = 0,
        Level1 = 1,
        Level2 = 2,
        Level3 = 3,
        Level4 = 4,
        Level5 = 5,
        Level6 = 6,
        Level7 = 7,
        Level8 = 8,
        Level9 = 9
    }
}
