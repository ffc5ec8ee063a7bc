/*
 * Holds in Context the SectorBuildingInfoContext subclass that fits whatever currently sits on one
 * slot. Set stores the slot and resubscribes. Subscribe listens for removal or type change of the
 * present building, or for an addition to the empty slot. Refresh works out the needed context
 * type and creates a new inner context only when that type differs or none exists, reusing the old
 * one otherwise. The slot is then always passed down to the inner context. This is how the inner
 * context is swapped as buildings are placed, removed or change type.
 */
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Static.Data;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Controls.MainScene.Sector.Buildings
{
    public class SectorBuildingContext : RefreshableContext, ISettableContext<SlotInfo>
    {
        /// <summary>
        /// Each value maps to one subclass in CreateNewContext. Default maps to the plain
        /// SectorBuildingInfoContext.
        /// </summary>
        public enum SectorBuildingContextType
        {
            Default = 0,
            Leveled,
            Upgradeable,
            WithClicker,
            WithSpecialClicker
        }

        private SlotInfo _slot;

        public readonly VariableContext<SectorBuildingInfoContext> Context = new VariableContext<SectorBuildingInfoContext>(null);

        public SectorBuildingContext()
        {
        }

        /// <summary>
        /// Creates an initial inner context of the given type before any slot is set. Refresh
        /// replaces it later if the slot needs a different type.
        /// </summary>
        public SectorBuildingContext(SectorBuildingContextType startType)
        {
            ContextType = startType;
            Context.SetValue(CreateNewContext());
        }

        /// <summary>
        /// Must be assigned before CreateNewContext runs, because that method reads it.
        /// </summary>
        public SectorBuildingContextType ContextType { get; private set; }

        public void Set(SlotInfo value)
        {
            // The same instance is ignored. A different instance for the same slot still
            // resubscribes.
            if (ReferenceEquals(_slot, value))
                return;

            _slot = value;
            MarkAsDirtyAndResubscribe();
        }

        protected sealed override void Subscribe(UserReadContext user)
        {
            if (_slot == null)
                return;

            var containedBuildnig = user.Sector.GetBuildingOnSlot(_slot.Id);
            if (containedBuildnig != null)
            {
                // Copied into a local so the removal filter compares against the building present
                // when subscribing.
                var buildingId = containedBuildnig.Id;

                Subscriber.Enable(user.Sector.OnBuildingsRemoved, o => buildingId == o.Id);
                Subscriber.Enable(containedBuildnig.ConstructionInfo.Constructable.OnTypeChanged);
            }
            else
            {
                // An empty slot wakes only for additions whose graphics slot id equals this slot.
                Subscriber.Enable(user.Sector.OnBuildingsAdded, o => _slot.Id == o.GraphicsInfo.SlotId);
            }
        }

        protected sealed override void Refresh(UserReadContext user)
        {
            if (_slot == null)
                return;

            var newNeededType = GetCurrentNeededContextType(user, _slot);

            // For example, when a titanium building appears on an empty slot, Default turns into
            // WithClicker, and a new SectorBuildingClickerContext is created.
            var newCurContext = (Context.Value == null || newNeededType != ContextType);

            // Updated before CreateNewContext, which builds from ContextType.
            ContextType = newNeededType;
            var cachedContext = newCurContext ? CreateNewContext() : Context.Value;
            // Also called on a reused context, which makes that context mark itself dirty and
            // resubscribe.
            cachedContext.Set(_slot);

            Context.SetValue(cachedContext);
        }

        private SectorBuildingContextType GetCurrentNeededContextType(UserReadContext user, SlotInfo slot)
        {
            if (slot == null)
                return SectorBuildingContextType.Default;

            var containedBuildnig = user.Sector.GetBuildingOnSlot(slot.Id);
            if (containedBuildnig == null)
                return SectorBuildingContextType.Default;

            // The slot kind decides the type. Standard slots also look at the building's type id.
            switch (slot.KindId)
            {
                case SlotKindId.Decor:
                    return SectorBuildingContextType.Default;
                case SlotKindId.Gate:
                    return SectorBuildingContextType.Leveled;
                case SlotKindId.CommandCenter:
                case SlotKindId.Bunker:
                case SlotKindId.ResourceCredits:
                case SlotKindId.Consulate:
                case SlotKindId.Hospital:
                    return SectorBuildingContextType.Upgradeable;
                case SlotKindId.ResourceTitanium:
                case SlotKindId.ResourceUranium:
                case SlotKindId.Turrets:
                case SlotKindId.Robots:
                    return SectorBuildingContextType.WithClicker;
                case SlotKindId.Standard:
                    switch (containedBuildnig.TypeId)
                    {
                        case 800:
                            return SectorBuildingContextType.WithClicker;
                        case 127:
                        case 138:
                        case 144:
                        case 850:
                            return SectorBuildingContextType.WithSpecialClicker;
                        default:
                            return SectorBuildingContextType.Upgradeable;
                    }
            }

            // Slot kinds not listed fall back to Default.
            return SectorBuildingContextType.Default;
        }

        private SectorBuildingInfoContext CreateNewContext()
        {
            switch (ContextType)
            {
                case SectorBuildingContextType.WithSpecialClicker:
                    return new SectorBuildingSpecialClickerContext();
                case SectorBuildingContextType.WithClicker:
                    return new SectorBuildingClickerContext();
                case SectorBuildingContextType.Upgradeable:
                    return new SectorBuildingUpgradeableContext();
                case SectorBuildingContextType.Leveled:
                    return new SectorBuildingLeveledContext();
            }

            return new SectorBuildingInfoContext();
        }
    }
}
