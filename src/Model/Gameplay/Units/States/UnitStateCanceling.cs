/*
 * Unit state holding a single serialized flag, stored under JSON key t.
 */
using Assets.Serialization;

namespace Assets.Model.Gameplay.Units.States
{
    public class UnitStateCanceling
    {
        [Json("t")] public bool TradingUnit;
    }
}
