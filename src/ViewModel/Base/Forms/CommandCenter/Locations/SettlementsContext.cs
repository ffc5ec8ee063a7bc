/*
 * Hosts a tab for plain mines and a tab for dynamic mines and chooses which one to open. The
 * constructor derives State once from the two feature settings. Each Refresh maps that state, and
 * for the both-enabled case the user's occupied locations, to a tab index.
 */
using Assets.Model.Base;
using Assets.Model;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Contextes.Tabs;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Locations;
using Assets.Model.Gameplay.Locations;

namespace Assets.ViewModel.Base.Forms.CommandCenter.Locations
{
	public class SettlementsContext : RefreshableContext
	{
		public enum Tab
		{
			Mines,
			DynamicMines
		}

		/// <summary>
		/// Distinct codes stored as ints in State, not combinable flags.
		/// </summary>
		public enum States
		{
			BothDisabled = 0x0,
			BothEnabled = 0x1,
			LocationOnly = 0x2,
			DynamicMineOnly = 0x3
		}

		public readonly TabsContext Tabs;
		public readonly IntProperty State = new IntProperty();

		public SettlementsContext()
		{
			// The tab order must match the Tab enum values, because Refresh casts a Tab directly
			// to an index.
			Tabs = new TabsContext(new IContext[] { new MinesContext(), new DynamicMinesContext() });
			State.Set((int)GetState());
		}

		private static States GetState()
		{
			var state = States.BothDisabled;

			if (AppModel.Settings.Features.ResourceMinesEnabled)
				state = States.LocationOnly;

			if (AppModel.Settings.Features.DynamicMines.Enabled)
				state = (state != States.LocationOnly) ? States.DynamicMineOnly : States.BothEnabled;

			return state;
		}

		protected override void Refresh(UserReadContext user)
		{
			Tabs.Index = (int)GetTabToOpen(user);
		}

		private Tab GetTabToOpen(UserReadContext user)
		{
			var state = (States)State.Value;
			switch (state)
			{
				case States.DynamicMineOnly:
					return Tab.DynamicMines;

				case States.LocationOnly:
					return Tab.Mines;

				// Starts on DynamicMines. A unit at a dynamic mine returns that tab at once;
				// otherwise a unit at a plain mine switches to Mines.
				case States.BothEnabled:
				{
					Tab targetTab = Tab.DynamicMines;
					foreach (var unit in user.Units.FindInOccupatedLocationUnits())
					{
						if (!unit.Value.TargetIsLocation)
							continue;

						Location location = user.Locations[unit.Key];
						if (location == null || !location.IsMine)
							continue;

						if (location.IsDinamicMine)
							return Tab.DynamicMines;

						targetTab = Tab.Mines;
					}

					return targetTab;
				}

				default:
					return Tab.Mines;
			}
		}

		public void SetTabIndex(int index)
		{
			Tabs.Index = index;
		}
	}
}
