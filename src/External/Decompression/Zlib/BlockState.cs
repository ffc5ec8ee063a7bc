/*
 * Four numbered block states, 0 to 3, that a zlib block step can end in.
 */
namespace External.Decompression.Zlib
{
    internal enum BlockState
    {
        NeedMore = 0,
        BlockDone = 1,
        FinishStarted = 2,
        FinishDone = 3
    }
}
