/*
 * Identifies a trading offer by its owner's id and the offer's id.
 */
using Assets.Serialization;

namespace Assets.Model.Gameplay.Units.Payloads
{
    public class TradingOfferPayload
    {
        [Json("i")] public long OfferOwnerId;

        [Json("o")] public long OfferId;
    }
}
