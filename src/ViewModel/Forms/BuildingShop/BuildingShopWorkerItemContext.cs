/*
 * Shows one construction-worker slot of the building shop, picked by index into the user's worker
 * array. Set stores the index and marks the context dirty only when the index changes. Refresh,
 * driven by the worker list's change event registered in Subscribe, then derives the slot's visual
 * state, labels and price, and for a busy worker the building under construction. OnBuyClick
 * checks the price through the mini bank helper, asks for confirmation and runs the buy-worker
 * command.
 */
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Shop.Commands;
using Assets.Model.Gameplay.Users;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Popups;


namespace Assets.ViewModel.Forms.BuildingShop
{
	public class BuildingShopWorkerItemContext : RefreshableContext, IFakeableContext, ISettableContext<int>
	{
		public readonly StringProperty WorkerName = new StringProperty();
		public readonly IntProperty VisibleState = new IntProperty();
		public readonly BoolProperty IsWorkerBought = new BoolProperty();
		public readonly BoolProperty IsReadyForWork = new BoolProperty();
		public readonly BoolProperty IsInProgress = new BoolProperty();
		public readonly IntProperty WorkerPrice = new IntProperty();
		public readonly StringProperty NextWorkerLabel = new StringProperty();
		public readonly StringProperty ObjectName = new StringProperty();
		public readonly IntProperty BuildingTypeId = new IntProperty();
		public readonly IntProperty BuildingLevel = new IntProperty();
		public readonly UpgradeObjectContext UpgradeObject = new UpgradeObjectContext();

		private int _workerIndex;

		public BuildingShopWorkerItemContext()
		{
		}

		public enum State
		{
			Normal,
			Next,
			Disabled
		}

		/// <summary>
		/// The field starts at 0, so calling Set(0) on a new context returns without marking it
		/// dirty.
		/// </summary>
		public void Set(int workerIndex)
		{
			if (_workerIndex == workerIndex)
			{
				return;
			}

			_workerIndex = workerIndex;
			MarkAsDirty();
		}

		protected override void Subscribe(UserReadContext user)
		{
			Subscriber.Enable(user.Workers.OnChanged);
		}

		protected override void Refresh(UserReadContext user)
		{
			// An index outside the worker array shows placeholder values, with the slot marked
			// Disabled.
			if (_workerIndex < 0 || _workerIndex >= user.Workers.Workers.Length)
			{
				RefreshFake();
				VisibleState.Set((int)State.Disabled);
				return;
			}

			var worker = user.Workers.Workers[_workerIndex];
			var building = worker.BuildingObject;
			// Example with worker states Ready, Ready, Disabled, Disabled, Disabled: index 2 stays
			// Normal because the slot before it is not disabled. Index 3 becomes Next because one
			// disabled slot precedes it and the one before that is not disabled. Index 4 becomes
			// Disabled. Indexes 0 and 1 are always Normal, and this also keeps the lookup at index
			// minus two inside the array.
			if (worker.State == WorkerState.Disabled && _workerIndex > 1)
			{
				var prevWorkerInfo = user.Workers.Workers[_workerIndex - 1];
				var prevprevWorkerInfo = user.Workers.Workers[_workerIndex - 2];
				if (prevWorkerInfo.State == WorkerState.Disabled && prevprevWorkerInfo.State != WorkerState.Disabled)
				{
					VisibleState.Set((int)State.Next);
				}
				else if (prevWorkerInfo.State == WorkerState.Disabled && prevprevWorkerInfo.State == WorkerState.Disabled)
				{
					VisibleState.Set((int)State.Disabled);
				}
				else
				{
					VisibleState.Set((int)State.Normal);
				}
			}
			else
			{
				VisibleState.Set((int)State.Normal);
			}

			// The worker name gets the one-based number (index 2 is shown as 3), while the
			// next-worker label gets the raw index.
			WorkerName.Set(Localizer.Instance.Localize("forms-buildingShop-workers_workerName", _workerIndex + 1));
			NextWorkerLabel.Set(Localizer.Instance.Localize("forms-buildingShop-workers_nextWorker", _workerIndex));

			// A busy worker without a building object skips this branch. Since Busy is neither
			// Ready nor Disabled, it ends in the placeholder values.
			if (worker.State == WorkerState.Busy && building != null)
			{
				IsWorkerBought.Set(true);
				IsReadyForWork.Set(false);
				IsInProgress.Set(true);
				WorkerPrice.Set(0);
				// The label shows the level being built, one above the building's current
				// construction level.
				ObjectName.Set(Localizer.Instance.Localize("forms-buildingShop-workers_objectName", building.Type.Name, building.ConstructionInfo.Level + 1));
				BuildingTypeId.Set(building.Type.Id);
				BuildingLevel.Set(BuildingFormatHelper.GetBuildingPreviewLevel(building));
				UpgradeObject.SetSceneObjectForUpgrade(new UserRef<SceneObject>(user, building));
			}
			else if (worker.State == WorkerState.Ready)
			{
				IsWorkerBought.Set(true);
				IsReadyForWork.Set(true);
				IsInProgress.Set(false);
				WorkerPrice.Set(0);
				ObjectName.Set(string.Empty);
				BuildingTypeId.Set(-1);
				BuildingLevel.Set(0);
			}
			else if (worker.State == WorkerState.Disabled)
			{
				IsWorkerBought.Set(false);
				IsReadyForWork.Set(false);
				IsInProgress.Set(false);
				WorkerPrice.Set(worker.Price == null ? 0 : (int)worker.Price.GoldMoney);
				ObjectName.Set(string.Empty);
				BuildingTypeId.Set(-1);
				BuildingLevel.Set(0);
				// Clears any upgrade target set by an earlier refresh in which this worker was
				// busy.
				UpgradeObject.SetSceneObjectForUpgrade(default(UserRef<SceneObject>));
			}
			else
			{
				RefreshFake();
			}
		}

		public void SetFake()
		{
			RefreshFake();
		}

		protected override void RefreshFake()
		{
			VisibleState.Set((int)State.Normal);
			IsWorkerBought.Set(false);
			IsReadyForWork.Set(false);
			IsInProgress.Set(false);
			WorkerPrice.Set(0);
			ObjectName.Set(string.Empty);
			BuildingTypeId.Set(-1);
			BuildingLevel.Set(0);
		}

		public void OnBuyClick()
		{
			using (var user = AppModel.ReadUser())
			{
				// The index is used here without a range check, so it has to lie inside the worker
				// array when the buy button is pressed.
				var workerInfo = user.Workers.Workers[_workerIndex];
				if (workerInfo == null || workerInfo.Price == null)
				{
					return;
				}

				// When the check returns false, the purchase stops before any confirmation dialog
				// is opened.
				var canBuy = MiniBankHelper.CheckAndOpen(workerInfo.Price);
				if (!canBuy)
				{
					return;
				}

				var message = Localizer.Instance.Localize("forms-buildingShop-workers_buyAlert", workerInfo.Price == null ? 0 : (int)workerInfo.Price.GoldMoney);
				AppViewModel.Dialogs.OpenMessageBox(
					message,
					DialogResult.Yes | DialogResult.No,
					true,
					result =>
					{
						if (result == DialogResult.Yes)
						{
							// The command runs only on Yes, and it is created without the worker
							// index.
							new BuyConstructionWorkerCmd().Execute();
						}
					});
			}
		}
	}
}
