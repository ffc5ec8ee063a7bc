/*
 * Three zlib strategy codes, numbered 0 to 2 in declared order.
 */
namespace External.Decompression.Zlib
{
    public enum CompressionStrategy
    {
        Default = 0,
        Filtered = 1,
        HuffmanOnly = 2
    }
}
