using System.Collections.Generic;
using System.Linq;
using Assets.Serialization;

namespace Assets.Model.Gameplay.SectorScene
{
    /// <summary>
    /// A set of slots unlocked together, optionally reserved for friends.
    /// </summary>
    public class SectorSlotExtension
    {
        [Json("s")] 
        public List<int> SlotIds;

        [Json("f")] 
        public bool IsForFriends;

        public SectorSlotExtension(List<int> slotIds)
        {
            SlotIds = slotIds;
        }

        public SectorSlotExtension(List<int> slotIds, bool isForFriends)
        {
            SlotIds = slotIds;
            IsForFriends = isForFriends;
        }

        /// <summary>
        /// Equality looks only at the slot ids; IsForFriends is ignored.
        /// </summary>
        public bool Equals(SectorSlotExtension other)
        {
            if (ReferenceEquals(null, other))
                return false;
            if (ReferenceEquals(this, other))
                return true;
            return SlotsAreSame(other.SlotIds);
        }

        /// <summary>
        /// Compares as sets when ids are unique: equal counts plus every id of the other list
        /// present here. With duplicates, [1,1,2] and [1,2,2] count as the same.
        /// </summary>
        private bool SlotsAreSame(IList<int> slotIds)
        {
            return slotIds.Count == SlotIds.Count && slotIds.All(id => SlotIds.Contains(id));
        }
    }
}
