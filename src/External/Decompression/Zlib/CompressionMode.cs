/*
 * Direction of a zlib stream: Compress is 0, Decompress is 1.
 */
namespace External.Decompression.Zlib
{
    public enum CompressionMode
    {
        Compress,
        Decompress
    }
}
