/*
 * Lists every moving troop and trading unit and rebuilds the list on unit added, removed and
 * state-change events. Each row gets LoadLocations as its missing-location callback. That fetch
 * shows IsLoading while it runs and marks the context dirty on success, so rows rebuild with the
 * loaded notes. Subscribe also ties auto battle report opening to DisableImpl, and OnDisabled
 * removes that handler.
 */
using System.Linq;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Base.Gameplay.Map.Commands;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Base.Network.GameServer;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Forms.CommandCenter.MovingUnits
{
	public class MovingUnitsContext : RefreshableContext
	{
		public readonly ContextList<MovingUnitItemContext> MovingUnitsList = new ContextList<MovingUnitItemContext>();
		public readonly BoolProperty                       IsEmpty         = new BoolProperty();
		public readonly BoolProperty                       IsLoading       = new BoolProperty();

		protected override void Subscribe(UserReadContext user)
		{
			Subscriber.Enable(user.Units.OnUnitAdded);
			Subscriber.Enable(user.Units.OnUnitRemoved);
			Subscriber.Enable(user.Units.OnUnitStateChanged);

            AppViewModel.MainScene.Context.AutoBattleReportOpening.OnAutoReportOpen += DisableImpl;
        }

	    protected override void OnDisabled()
	    {
	        // Each link is checked because any of them can be null by the time the context is
	        // disabled.
	        if (AppViewModel.MainScene != null && AppViewModel.MainScene.Context != null && AppViewModel.MainScene.Context.AutoBattleReportOpening != null)
	        {
                AppViewModel.MainScene.Context.AutoBattleReportOpening.OnAutoReportOpen -= DisableImpl;
            }
	    }

	    protected override void Refresh(UserReadContext user)
		{
			// Troops come first, then trading units, each group sorted by UnitId on its own; only
			// IsEmpty is set here, and IsLoading is set only by LoadLocations.
			MovingUnitsList.Set(user, user.Units.GetUnits(UnitFilterTypeId.Troops, UnitFilterStateId.Moving, UnitFilterOwnerId.Any, TroopsOrderId.All)
						.OrderBy(unit => unit.UnitId).Concat(user.Units.GetUnits(UnitFilterTypeId.Trading, UnitFilterStateId.Moving, UnitFilterOwnerId.Any, TroopsOrderId.All)
						.OrderBy(unit => unit.UnitId)).Select(unit => new MovingUnitItemContext.State { Action = LoadLocations, Unit = unit}));

			IsEmpty.Set(MovingUnitsList.Count == 0);
		}

		private void LoadLocations()
		{
			// Every row missing a note calls this, so several rows can each start their own fetch.
			new GetLocationsCmd()
				.IfStarting(cmd => IsLoading.Set(true))
				.IfOk(cmd =>
				{
					IsLoading.Set(false);
					MarkAsDirty();
				})
				// A failed fetch only ends the loading; a refresh would have the rows ask again.
				.IfError(cmd => IsLoading.Set(false))
				.Execute();
		}
	}
}
