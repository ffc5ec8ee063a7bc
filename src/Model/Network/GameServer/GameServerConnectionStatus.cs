/*
 * Counts consecutive failed game-server calls, shared by all commands. Once the count reaches
 * MaxErrorsInRow, IsReloginRequired stays true until a success resets it.
 */
using System.Threading;

namespace Assets.Model.Network.GameServer
{
    public static class GameServerConnectionStatus
    {
        public const int MaxErrorsInRow = 3;

        private static int _errorsInRow;

        public static int ErrorsInRaw
        {
            get { return _errorsInRow; }
        }

        /// <summary>
        /// A plain read; only the updates go through Interlocked.
        /// </summary>
        public static bool IsReloginRequired()
        {
            return _errorsInRow >= MaxErrorsInRow;
        }

        public static void OnHttpOk()
        {
            Interlocked.Exchange(ref _errorsInRow, 0);
        }

        public static void OnHttpError()
        {
            Interlocked.Increment(ref _errorsInRow);
        }
    }
}
