/*
 * Extends the upgradeable building context with dragon state: whether the dragon is active and
 * whether the clicker over the building is offered. A click opens the dragon info form on the most
 * relevant tab. The building's subscriptions also follow dragon changes, and normalized updates
 * are enabled only while a timed refresh may be pending. On those updates RefreshOnNormalized may
 * send a refresh command and then redraws the details.
 */
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Dragon.Commands;
using Assets.ViewModel.Base.Common;
using Assets.ViewModel.Common;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Forms.Dragon;
using System;
using System.Linq;
using Assets.ViewModel.Controls.MainScene.Sector.Buildings;
using Assets.ViewModel.Stormfall.Common;

namespace Assets.ViewModel.Base.Controls.MainScene.Sector.Buildings
{
	public class SectorBuildingDragonContext : SectorBuildingUpgradeableContext
	{
		public readonly BoolProperty IsDragonActive = new BoolProperty();
		public readonly BoolProperty ClickerVisibility = new BoolProperty();

		private DateTime _currentDate;
		private bool _isHitsOrDragonRefreshSent;

		protected override void SubscribeBuilding(UserReadContext user, SceneObject so)
		{
			base.SubscribeBuilding(user, so);
			Subscriber.Enable(user.Dragon.OnChanged);
			UpdateSubscribe(user);
		}
		private void UpdateSubscribe(UserReadContext user)
		{
			// Normalized updates stay enabled for an inactive dragon. They are also enabled for an
			// active one with no hits left and a hits refresh still counting down, or at the daily
			// fight limit with a battle refresh counting down.
			if (!user.Dragon.IsActive())
			{
				Subscriber.EnableOnNormalized(user);
				return;
			}

			bool leftHitsRefresh = user.Dragon.HitsCount == 0 && user.Dragon.GetLeftHitsRefreshSeconds() > 0;
			bool leftFightsRefresh = user.Dragon.TodayFightsCount >= AppModel.Settings.Features.Dragon.MaxFightsPerDay && user.Dragon.GetLeftBattlesRefreshSeconds() > 0;
			if (leftHitsRefresh || leftFightsRefresh)
			{
				Subscriber.EnableOnNormalized(user);
			}
		}

		protected override void UpdateDetails(UserReadContext user, SceneObject so)
		{
			base.UpdateDetails(user, so);
			UpdateDragonDetails(user, so);
		}

		protected void UpdateDragonDetails(UserReadContext user, SceneObject so)
		{
			var resultAbility = user.Dragon.CanResearchAbilityNow();
			var hasSelectedAbilities = user.Dragon.SelectedAbilities.Any();

			IsDragonActive.Set(user.Dragon.IsActive());
			// Shown only while the building is not in progress and the dragon has a battle, can
			// research an ability, has no selected abilities, or is inactive.
			ClickerVisibility.Set(!so.InProgress && (user.Dragon.HasBattle() || resultAbility || !hasSelectedAbilities || !user.Dragon.IsActive()));
			// Re-evaluated after each details update so the normalized subscription follows the
			// current dragon state.
			UpdateSubscribe(user);
		}

		protected override void RefreshOnNormalized(UserReadContext user)
		{
			base.RefreshOnNormalized(user);
			DragonHelpers.CheckAndExecuteDragonRefreshing(user, ref _currentDate, ExecuteHitsRefreshing);
			if (!_building.IsNull)
			{
				UpdateDragonDetails(user, _building.Get(user));
			}
		}

		#region viewmodel stuff

		public void OnClickClicker()
		{
			bool hasFight;
			bool hasAbility;

			using (var user = AppModel.ReadUserOrUseCurrent())
			{
				hasFight = user.Dragon.HasBattle();
				hasAbility = user.Dragon.CanResearchAbilityNow();
			}

			// A pending battle takes priority over a researchable ability; the Info tab is the
			// fallback.
			var state = hasFight ? new DragonInfoContext.State(DragonInfoContext.Tab.Battle) :
						hasAbility ? new DragonInfoContext.State(DragonInfoContext.Tab.AbilitiesTree) :
						new DragonInfoContext.State(DragonInfoContext.Tab.Info);

			AppViewModel.Forms.Open(FormType.DragonInfoForm, state);
		}

		#endregion

		public void ExecuteHitsRefreshing()
		{
			// Only one refresh command is in flight at a time; later calls return until it
			// finishes and resubscribes.
			if (_isHitsOrDragonRefreshSent)
			{
				return;
			}
			// Set before Execute, so a command that finishes synchronously still clears it.
			_isHitsOrDragonRefreshSent = true;
			new DragonRefreshMonsterCmd().IfFinished(_ =>
			{
				_isHitsOrDragonRefreshSent = false;
				MarkAsDirtyAndResubscribe();
			}).Execute();
		}
	}
}
