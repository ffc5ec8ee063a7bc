/*
 * Three internal deflate variants, Store, Fast and Slow, valued 0 to 2.
 */
namespace External.Decompression.Zlib
{
	internal enum DeflateFlavor
	{
		Store,
		Fast,
		Slow
	}
}
