/*
 * Carries a trade shipment: the caravan count and speed, the resources and a drawing part.
 */
using Assets.Model.Gameplay.Common;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Units.Payloads
{
    public class TradingPayload
    {
        [Json("c")] public int NumberOfCaravans;

        [Json("s")] public double CaravanSpeed;

        [Json("r")] public Resources Resources;

        [Json("d")] public Technologies.DrawingPart DrawingPart;

        /// <summary>
        /// Compares serialized JSON text, so every serialized field must match.
        /// </summary>
        public bool IsEqual(TradingPayload p)
        {
            return JsonC.ToJsonStr(this) == JsonC.ToJsonStr(p);
        }
    }
}
