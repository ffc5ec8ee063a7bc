/*
 * Keeps the command center's list of moving units. Each Refresh rebuilds every row: moving troop
 * units first, then moving trading units, each group sorted by unit id. Rows report missing
 * location notes through LoadLocations. That method runs a location fetch, shows IsLoading while
 * it runs, and on success marks the context dirty so the list is rebuilt with the notes present.
 * Subscribe listens for units being added, removed or changing state, and disables the list while
 * an auto battle report opens.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Map;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Gameplay.Units;
using Assets.Model.Network.GameServer;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Forms.CommandCenter.MovingUnits;
using Assets.Model.Base.Gameplay.Map.Commands;

namespace Assets.ViewModel.Forms.CommandCenter.MovingUnits
{
	public class MovingUnitsContext : RefreshableContext
	{
		public readonly Collection<MovingUnitItemContext> MovingUnitsList = new Collection<MovingUnitItemContext>();
		public readonly BoolProperty IsEmpty = new BoolProperty();
		public readonly BoolProperty IsLoading = new BoolProperty();

		public MovingUnitsContext()
		{
		}

		protected override void Subscribe(UserReadContext user)
		{
			Subscriber.Enable(user.Units.OnUnitAdded);
			Subscriber.Enable(user.Units.OnUnitRemoved);
			Subscriber.Enable(user.Units.OnUnitStateChanged);
			// Removed again in OnDisabled, so the handler does not build up over repeated enable
			// cycles.
			AppViewModel.MainScene.Context.AutoBattleReportOpening.OnAutoReportOpen += DisableImpl;
		}

		protected override void OnDisabled()
		{
			AppViewModel.MainScene.Context.AutoBattleReportOpening.OnAutoReportOpen -= DisableImpl;
		}

		protected override void Refresh(UserReadContext user)
		{
			var items = new List<MovingUnitItemContext>();

			// Troop ids 9 and 4 with trading id 2 come out as 4, 9, 2.
			var units = user.Units.GetUnits(
					UnitFilterTypeId.Troops,
					UnitFilterStateId.Moving,
					UnitFilterOwnerId.Any,
					TroopsOrderId.All
				).OrderBy(unit => unit.UnitId)
				.Concat(
					user.Units.GetUnits(
						UnitFilterTypeId.Trading,
						UnitFilterStateId.Moving,
						UnitFilterOwnerId.Any,
						TroopsOrderId.All
					).OrderBy(unit => unit.UnitId)
				);

			foreach (var unit in units)
			{
				var item = new MovingUnitItemContext();
				// Attached before Set, which may call it straight away.
				item.AddOLoadLocationsHandler(LoadLocations);
				item.Set(user, new MovingUnitItemContext.State { Unit = unit });
				items.Add(item);	
			}

			// Replaces the whole collection; rows are not reused from one refresh to the next.
			MovingUnitsList.Set(items);
			IsEmpty.Set(MovingUnitsList.Count == 0);
		}

		private void LoadLocations()
		{
			// Every row that lacks its location note calls this, so a single refresh can start
			// several fetches.
			new GetLocationsCmd()
				.IfStarting((cmd) =>
				{
					IsLoading.Set(true);
				})
				.IfOk((cmd) =>
				{
					IsLoading.Set(false);
					MarkAsDirty();
				})
				// A failed fetch only ends the loading; a refresh would have the rows ask again.
				.IfError((cmd) => IsLoading.Set(false))
				.Execute();
		}
	}
}
