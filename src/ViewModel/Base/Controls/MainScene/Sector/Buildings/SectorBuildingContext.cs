/*
 * Holds one sector slot and picks which building info context the view shows for it. Set stores
 * the slot and requests a resubscribe and refresh. Subscribe then watches either the building on
 * the slot, for its removal and type changes, or buildings being added to an empty slot. Refresh
 * maps the slot kind and the building's type id to a SectorBuildingContextType. It swaps in a new
 * inner context only when that type changes and otherwise re-sets the existing one.
 */
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Static.Data;
using Assets.Model.Gameplay.Static.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls.MainScene.Sector.Buildings;

namespace Assets.ViewModel.Base.Controls.MainScene.Sector.Buildings
{
	public class SectorBuildingContext : RefreshableContext, ISettableContext<SlotInfo>
	{
		public enum SectorBuildingContextType
		{
			Default,
			Leveled,
			Upgradeable,
			WithClicker,
			WithSpecialClicker,
			Custom
		}

		private SlotInfo _slot;

		public readonly VariableContext<SectorBuildingInfoContext> Context = new VariableContext<SectorBuildingInfoContext>(null);

		public SectorBuildingContextType ContextType { get; private set; }

		/// <summary>
		/// This constructor leaves Context null and ContextType at Default, so the first Refresh
		/// creates the inner context.
		/// </summary>
		public SectorBuildingContext()
		{ }

		public SectorBuildingContext(SectorBuildingContextType startType)
		{
			ContextType = startType;
			Context.SetValue(CreateNewContext());
		}

		#region ISettableContext implementation

		public void Set(SlotInfo value)
		{
			// Reference comparison: setting the same SlotInfo again does nothing.
			if (_slot == value)
			{
				return;
			}
			_slot = value;

			MarkAsDirtyAndResubscribe();
		}

		#endregion

		#region Context implementation

		protected sealed override void Subscribe(UserReadContext user)
		{
			if (_slot == null)
			{
				return;
			}
			var building = user.Sector.GetBuildingOnSlot(_slot.Id);
			if (building != null)
			{
				var id = building.Id;
				// The id is copied to a local so only the removal of this exact building triggers
				// an update, not of another one later placed on the slot.
				Subscriber.Enable<SceneObject>(user.Sector.OnBuildingsRemoved, o => id == o.Id);
				Subscriber.Enable(building.ConstructionInfo.Constructable.OnTypeChanged);
			}
			else
			{
				Subscriber.Enable<SceneObject>(user.Sector.OnBuildingsAdded, o => _slot.Id == o.GraphicsInfo.SlotId);
			}
		}

		protected sealed override void Refresh(UserReadContext user)
		{
			if (_slot == null)
			{
				return;
			}
			var newType = GetCurrentNeededContextType(user, _slot);

			// A null inner context also forces creation, covering the parameterless constructor.
			var forceRecreate = Context.Value == null || (newType != ContextType);
			
			// ContextType must be assigned before CreateNewContext, which switches on it.
			ContextType = newType;
			
			var context = forceRecreate ? CreateNewContext() : Context.Value;
			context.Set(_slot);
			Context.SetValue(context);
		}

		#endregion

		#region protected methods

		/// <summary>
		/// Example: a Standard slot with type id 800 gives WithClicker, type 127 gives
		/// WithSpecialClicker, and any other type gives Upgradeable. An empty slot or a Decor slot
		/// gives Default. This method never returns Custom.
		/// </summary>
		protected virtual SectorBuildingContextType GetCurrentNeededContextType(UserReadContext user, SlotInfo slot)
		{
			if (slot == null)
			{
				return SectorBuildingContextType.Default;
			}

			var building = user.Sector.GetBuildingOnSlot(slot.Id);
			if (building == null)
			{
				return SectorBuildingContextType.Default;
			}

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
					switch (building.TypeId)
					{
						case 800:
							return SectorBuildingContextType.WithClicker;

						case 127:
						case 138:
						case 144:
						case 149:
						case 850:
							return SectorBuildingContextType.WithSpecialClicker;

						default:
							return SectorBuildingContextType.Upgradeable;
					}

				default:
					return SectorBuildingContextType.Default;
			}
		}

		protected virtual SectorBuildingInfoContext CreateNewContext()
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
				// Custom and Default both fall through to the plain SectorBuildingInfoContext.
				default:
					return new SectorBuildingInfoContext();
			}
		}

		#endregion
	}
}
