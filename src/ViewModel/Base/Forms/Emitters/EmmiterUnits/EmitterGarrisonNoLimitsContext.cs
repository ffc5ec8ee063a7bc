/*
 * Adds a garrison unit list to the emitter units tab. After the base refresh, it builds UnitsList
 * from LocationsHelper using the current user and location, and passes LoadLocations as a callback
 * the helper can invoke.
 */
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Locations;
using Assets.Model.Gameplay.Locations;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Forms.CommandCenter.TroopsInSector;
using Assets.Model.Common.Misc;

namespace Assets.ViewModel.Base.Forms.Emitters.EmmiterUnits
{
	public class EmitterGarrisonNoLimitsContext : EmitterUnitsTabContext
	{
		public readonly Collection<TroopInSectorItemContext> UnitsList = new Collection<TroopInSectorItemContext>();
		protected override void Refresh(UserReadContext user)
		{
			// The base refresh runs first, before the location reference is checked.
			base.Refresh(user);
			if (base.LocationRef.IsNull)
			{
				return;
			}
			Location location = base.LocationRef.Get(user);
			this.UnitsList.Set(LocationsHelper.GetEmitterGarrisonUnitsList(user, location, new System.Action(this.LoadLocations)));
		}
	}
}
