/*
 * Keeps a server clock without asking the server again. The setter stores the server's time
 * together with the local tick count, and the getter adds the milliseconds elapsed since then. A
 * lock guards the pair, and reading before any set throws.
 */
using System;

namespace Assets.Model.Network.GameServer.Managers
{
   public class ServerTimeManager
   {
      private DateTime _lastServerTime;
      private int _lastTickCount;

      private readonly object _lock = new object ();

      public DateTime UtcNow
      {
         get
         {
            lock (_lock)
            {
               if (_lastServerTime == default (DateTime))
                  throw new InvalidOperationException ("ServerTime is not initialized");

               var now = Environment.TickCount;
               // Environment.TickCount wraps from int.MaxValue to negative values. For example,
               // last int.MaxValue - 5 and now int.MinValue + 10 gives 10 + 5 = 15 ms.
               var deltaMs = now >= _lastTickCount
                  ? now - _lastTickCount
                  : (now - int.MinValue) + (int.MaxValue - _lastTickCount);

               return _lastServerTime + TimeSpan.FromMilliseconds (deltaMs);
            }
         }
         set
         {
            lock (_lock)
            {
               _lastServerTime = value;
               _lastTickCount = Environment.TickCount;
            }
         }
      }
   }
}
