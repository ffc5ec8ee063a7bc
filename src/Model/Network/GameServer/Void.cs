/*
 * Type argument meaning no data; its private constructor allows no instances, so Void values are
 * null.
 */
namespace Assets.Model.Network.GameServer
{
   public sealed class Void
   {
      private Void ()
      {
      }
   }
}
