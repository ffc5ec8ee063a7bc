/*
 * Map marker for a spot where an alliance city can be placed. Set fills the position and derives
 * the key from it, and OnRefresh deliberately does nothing. A tap opens the placement popup only
 * for the alliance lead, or for users whose alliance has a city and who pass HasCityPermissions.
 */
using Assets.ViewModel.Controls.MainScene.Map;
namespace Assets.ViewModel.Base.Controls.MainScene.Map
{
	using Assets.Model.Base;
	using Assets.Model;
	using Assets.Model.Base.Gameplay;
	using Assets.Model.Gameplay;
	using Assets.Model.Base.Gameplay.Static;
	using Assets.Model.Gameplay.Static;
	using Assets.ViewModel.Base.Common.Contextes;
	using Assets.ViewModel.Common.Contextes;
	using Assets.ViewModel.Base.Common.Contextes.Core;
	using Assets.ViewModel.Common.Contextes.Core;

	/// <summary>
	/// The global map alliance city place context.
	/// </summary>
	public class GlobalMapAllianceCityPlaceContext : GlobalMapItemContext, IKeyAdapter, ISettableContext<GlobalMapAllianceCityPlaceContext.State>
	{
		/// <summary>
		/// Identifies the marker through IKeyAdapter and is copied from State.UniqueKey in Set.
		/// </summary>
		public long Key { get; private set; }

		#region overrides

		public void Set(State state)
		{
			this.Position.Set(state.Position);
			this.Key = state.UniqueKey;
		}

		public override void OpenMenu()
		{
			if (HasPermissionsForOpen())
				AppViewModel.Popups.Open(PopupType.GlobalMapAllianceCityPlacePopup, this.Position.GetPos());
		}

		protected override void OnRefresh(UserReadContext user)
		{
		}

		private static bool HasPermissionsForOpen()
		{
			// ReadUserOrUseCurrent is disposed by the using block once the check returns.
			using(var user = AppModel.ReadUserOrUseCurrent())
			{
				// The lead passes immediately. Other users need both an existing alliance city and
				// city permissions, checked in that order.
				if (user.Alliance.IsAllianceLead) return true;
				return user.Alliance.City.HasAllianceCity && user.Alliance.City.HasCityPermissions();
			}
		}

		#endregion

		public class State
		{
			public Model.Base.Gameplay.Map.MapPos Position;
			public long UniqueKey;

			public State(Model.Base.Gameplay.Map.MapPos position)
			{
				Position = position;
				// The key is derived from the position's hash code, so states built from equal
				// positions yield equal keys.
				UniqueKey = position.GetHashCode();
			}
		}
	}
}
