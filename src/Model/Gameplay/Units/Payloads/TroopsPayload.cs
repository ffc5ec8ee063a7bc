/*
 * Describes troops sent with a unit, along with optional support troops from other users keyed by
 * owner id.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Troops;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Units.Payloads
{
    public class TroopsPayload
    {
        [Json("o")] public TroopsOrderId Order;

        [Json("t")] public Troops.Troops Troops;

        [Json("s")] public List<SupportTroops> SupportTroops;

        [Json("x")] public bool RobResources;

        [Json("r")] public Resources Resources;

        /// <summary>The tower slot the troops are sent to; null for any other target.</summary>
        [Json("l")] public int? SlotId;

        /// <summary>
        /// Fields are copied by reference, so the copy shares its Troops, SupportTroops list and
        /// Resources objects with the source.
        /// </summary>
        public TroopsPayload ShallowCopy()
        {
            return (TroopsPayload) MemberwiseClone();
        }

        /// <summary>
        /// A null list means no support; an empty list still counts as having support.
        /// </summary>
        public bool HasSupport
        {
            get { return SupportTroops != null; }
        }

        public bool IsSupportedBy(long userId)
        {
            return HasSupport && SupportTroops.Any(tr => tr.OwnerUserId == userId);
        }

        /// <summary>
        /// Returns the first entry for that owner, or null when there is no list or no match.
        /// </summary>
        public SupportTroops GetSupportTroops(long userId)
        {
            return SupportTroops == null ? null : SupportTroops.FirstOrDefault(tr => tr.OwnerUserId == userId);
        }
    }

    public class SupportTroops
    {
        [Json("o")] public long OwnerUserId;

        [Json("t")] public Troops.Troops Troops;
    }
}
