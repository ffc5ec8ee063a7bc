/*
 * Feeds the build section of the action panel from the user's workers. Initialize creates one item
 * context for each worker. On every normalized tick, the refresh counts busy and non-disabled
 * workers for the badge. It then picks the in-progress construction with the shortest remaining
 * time and publishes that construction's progress, its remaining time, and whether its instant
 * boost is free. RefreshFake fills in fixed placeholder values.
 */
namespace Assets.ViewModel.Controls.ActionPanel
{
	using System.Linq;
	using Assets.Model.Common.Misc;
	using Assets.Model.Gameplay;
	using Assets.Model.Gameplay.Users;
	using Assets.ViewModel.Common.Contextes;
	using Assets.ViewModel.Common.Contextes.Core;
	using Assets.ViewModel.Controls.ActionPanel.Items;

	public class ActionPanelBuildContext : RefreshableContext
	{
		public readonly StringProperty BuildBadge = new StringProperty();

		public readonly FloatProperty BuildProgress = new FloatProperty();

		public readonly BoolProperty HasFreeBoost = new BoolProperty();
		
		public readonly StringProperty Time = new StringProperty();

		public readonly Collection<ActionPanelBuildItemContext> Items = new Collection<ActionPanelBuildItemContext>();

		protected override void Initialize(UserReadContext user)
		{
			// The item list length follows the worker array length, including disabled workers.
			this.Items.SetByIndex(user.Workers.Workers.Length);
		}

		protected override void Subscribe(UserReadContext user)
		{
			// Only the normalized tick is subscribed, so the badge and timer are rebuilt on that
			// tick rather than on worker events.
			this.Subscriber.EnableOnNormalized();
		}

		protected override void RefreshOnNormalized(UserReadContext user)
		{
			var busyWorkersCount = user.Workers.Workers.Count(info => info.State == WorkerState.Busy);
			var activeWorkersCount = user.Workers.Workers.Count(info => info.State != WorkerState.Disabled);
			// Example: two busy workers out of three that are not disabled gives "2/3".
			this.BuildBadge.Set(string.Format("{0}/{1}", busyWorkersCount, activeWorkersCount));
			if (busyWorkersCount > 0)
			{
				float worstProgress = 0;
				System.TimeSpan worstTimeSpan = new System.TimeSpan();
				Assets.Model.Gameplay.Common.SceneObjects.SceneObject worstBuildingObject = null;
				for (int index = 0; index < user.Workers.Workers.Length; index++)
				{
					// Workers with no building, a construction that is not running, or a missing
					// progress or time value are skipped.
					Assets.Model.Gameplay.Common.SceneObjects.SceneObject buildingObject = user.Workers.Workers[index].BuildingObject;
					if (buildingObject == null)
					{
						continue;
					}

					if (!buildingObject.ConstructionInfo.IsInProgress)
					{
						continue;
					}

					if (!buildingObject.ConstructionInfo.Progress.HasValue)
					{
						continue;
					}

					if (!buildingObject.ConstructionInfo.LeftTime.HasValue)
					{
						continue;
					}

					// Find worst values
					if (worstBuildingObject == null || buildingObject.ConstructionInfo.LeftTime.Value < worstTimeSpan)
					{
						worstProgress = buildingObject.ConstructionInfo.Progress.Value;
						worstTimeSpan = buildingObject.ConstructionInfo.LeftTime.Value;
						worstBuildingObject = buildingObject;
					}
				}

				// Construction progress is on a 0–100 scale and the bound property uses 0–1, so 45
				// becomes 0.45.
				this.BuildProgress.Set(worstProgress / 100);
				if (worstBuildingObject != null)
				{
					System.TimeSpan? leftTime = worstBuildingObject.ConstructionInfo.LeftTime;
					// Times of one second or less show as empty text rather than a near-zero
					// countdown.
					this.Time.Set(leftTime.HasValue && leftTime.Value.TotalSeconds > 1 ? DateFormatHelper.GetDateTimeString(leftTime.Value, DateFormatModes.Short, false, false) : string.Empty);

					var instantBoostPrice = user.Shop.GetInstantObjectBoostPrice(worstBuildingObject);
					// A missing price or a gold cost of zero both count as a free boost.
					this.HasFreeBoost.Set(instantBoostPrice == null || (int)instantBoostPrice.GoldMoney == 0);
				}
				else
				{
					this.Time.Set(string.Empty);
					this.HasFreeBoost.Set(false);
				}
			}
			else
			{
				this.Time.Set(string.Empty);
				this.BuildProgress.Set(0);
				this.HasFreeBoost.Set(false);
			}
		}

		protected override void RefreshFake()
		{
			this.BuildBadge.Set("2/4");
			this.BuildProgress.Set(0.2f);
			this.Time.Set("12м. 33с.");
			this.HasFreeBoost.Set(true);
			this.Items.SetByIndex(4);
		}
	}
}
