/*
 * Feeds the tracking section of the action panel from moving units. Refresh runs when units are
 * added, removed or change state. It counts moving enemy troops for the badge and caches the
 * moving unit with the shortest remaining time. On each normalized tick, RefreshOnNormalized reads
 * only that cached unit to update progress and time.
 */
namespace Assets.ViewModel.Controls.ActionPanel
{
	using Assets.Model.Common.Misc;
	using Assets.Model.Gameplay;
	using Assets.Model.Gameplay.Map;
	using Assets.Model.Gameplay.Troops;
	using Assets.Model.Gameplay.Units;
	using Assets.ViewModel.Common.Contextes;
	using Assets.ViewModel.Common.Contextes.Core;
	using Assets.ViewModel.Controls.ActionPanel.Items;

	public class ActionPanelTrackingContext : RefreshableContext
	{
		public readonly StringProperty TrackingBadge = new StringProperty();

		public readonly FloatProperty TrackingProgress = new FloatProperty();

		public readonly StringProperty Time = new StringProperty();
		
		/// <summary>
		/// Cached by Refresh and read each tick; null when no moving unit has a remaining time.
		/// </summary>
		private Unit _nearestUnit;

		public readonly ActionPanelTrackingItemContext FromSectorContext = new ActionPanelTrackingItemContext(ActionPanelTrackingItemContext.States.FromSector);

		public readonly ActionPanelTrackingItemContext ToSectorContext = new ActionPanelTrackingItemContext(ActionPanelTrackingItemContext.States.ToSector);

		public readonly ActionPanelTrackingItemContext EnemiesContext = new ActionPanelTrackingItemContext(ActionPanelTrackingItemContext.States.Enemies);

		public readonly ActionPanelTrackingItemContext SupportersContext = new ActionPanelTrackingItemContext(ActionPanelTrackingItemContext.States.Support);

		protected override void Subscribe(UserReadContext user)
		{
			this.Subscriber.Enable(user.Units.OnUnitAdded);
			this.Subscriber.Enable(user.Units.OnUnitRemoved);
			this.Subscriber.Enable(user.Units.OnUnitStateChanged);

			this.Subscriber.EnableOnNormalized();
		}

		protected override void RefreshOnNormalized(UserReadContext user)
		{
			// Unit progress is on a 0–100 scale, so 50 becomes 0.5. With no unit cached, the
			// progress is 0 and the time is empty.
			this.TrackingProgress.Set(this._nearestUnit != null && this._nearestUnit.Progress.HasValue ? (float)this._nearestUnit.Progress.Value / 100 : 0);
			this.Time.Set(this._nearestUnit != null && this._nearestUnit.LeftTime.HasValue ? DateFormatHelper.GetDateTimeString(this._nearestUnit.LeftTime.Value, DateFormatModes.Short, true, false) : string.Empty);
		}

		protected override void Refresh(UserReadContext user)
		{
			var enemies = user.Units.GetUnits(UnitFilterTypeId.Troops, UnitFilterStateId.Moving, UnitFilterOwnerId.Enemy, TroopsOrderId.All);
			// A zero count shows as an empty badge rather than "0".
			this.TrackingBadge.Set(enemies.Count > 0 ? enemies.Count.ToString(System.Globalization.CultureInfo.InvariantCulture) : string.Empty);

			// Unlike the badge, this search covers moving units of any type and owner.
			var movingUnits = user.Units.GetUnits(UnitFilterTypeId.Any, UnitFilterStateId.Moving, UnitFilterOwnerId.Any, TroopsOrderId.All);
			System.TimeSpan worstTimeSpan = new System.TimeSpan();
			Unit worstUnit = null;
			for (int index = 0; index < movingUnits.Count; index++)
			{
				var unit = movingUnits[index];
				if (unit == null)
				{
					continue;
				}

				if (!unit.LeftTime.HasValue)
				{
					continue;
				}

				// Find worst values
				if (worstUnit == null || unit.LeftTime.Value < worstTimeSpan)
				{
					worstTimeSpan = unit.LeftTime.Value;
					worstUnit = unit;
				}
			}

			this._nearestUnit = worstUnit;
		}

		protected override void RefreshFake()
		{
			this.TrackingBadge.Set(23);
			this.TrackingProgress.Set(0.5f);
			this.Time.Set("12м. 33с.");
		}
	}
}
