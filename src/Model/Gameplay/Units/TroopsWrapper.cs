/*
 * A writable view over a user's troop data that adds setters and mutators on top of the read-only
 * wrapper it inherits from. The three list and storage properties read and write TroopsData
 * directly. Each add or remove changes the stored Troops object in place and then enqueues that
 * same object on OnTroopsChanged, so listeners receive the updated troops. Factory returns the
 * base factory cast to its editable type.
 */
using System.Collections.Generic;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Gameplay.Users;

namespace Assets.Model.Gameplay.Units
{
    public class TroopsWrapper : TroopsWrapperReadOnly
    {
        public TroopsWrapper(User user, UserWrapper wrapper) : base(user, wrapper)
        {
        }

        public new TroopsFactoryWrapper Factory
        {
            get
            {
                // The cast throws InvalidCastException if the base factory is not a
                // TroopsFactoryWrapper.
                return (TroopsFactoryWrapper) base.Factory;
            }
        }

        public Troops.Troops MissileStorage
        {
            get { return TroopsData.MissileStorage; }
            set { TroopsData.MissileStorage = value; }
        }

        public List<TroopsLosses> RawLosses
        {
            get { return TroopsData.TroopsLosses; }
            set { TroopsData.TroopsLosses = value; }
        }

        public List<TroopsLosses> RawFreeLosses
        {
            get { return TroopsData.FreeTroopsLosses; }
            set { TroopsData.FreeTroopsLosses = value; }
        }

        public void AddTroops(Troops.Troops troops)
        {
            TroopsData.Troops.AddTroops(troops);
            // The enqueue runs after the mutation, so the queued object already holds the new
            // counts.
            OnTroopsChanged.Enqueue(TroopsData.Troops);
        }

        public void AddTroops(int typeId, long count)
        {
            TroopsData.Troops.AddTroops(typeId, count);
            OnTroopsChanged.Enqueue(TroopsData.Troops);
        }

        /// <summary>
        /// Goes through the same change queue as the add methods, so listeners cannot tell removals
        /// from additions by the event alone.
        /// </summary>
        public void RemoveTroops(Troops.Troops troops)
        {
            TroopsData.Troops.RemoveTroops(troops);
            OnTroopsChanged.Enqueue(TroopsData.Troops);
        }
    }
}
