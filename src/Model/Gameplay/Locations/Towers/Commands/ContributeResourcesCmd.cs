/*
 * Puts a user's resources into an alliance tower: either titanite, uranium and money in equal
 * amounts, or gold alone. Validate rejects bad input before anything changes. PreEdit takes the
 * resources from the user and counts a daily tower update for non-gold gifts. Edit receives the
 * amounts the server accepted, refunds the rest, and applies either the gold upgrade or the
 * resource upgrade. Undo reverses PreEdit. A tower of level L is priced from entry L - 1 of the
 * static UpgradePrice table.
 */
using System;
using Assets.Model.Common.Analytics;
using Assets.Model.Common.Errors;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Locations.Notes;
using Assets.Model.Gameplay.Static;
using Assets.Model.Network.GameServer;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Locations.Towers.Commands
{
	public class ContributeResourcesCmd : UserEditCmd<ContributeResourcesCmd.Input, Common.Resources>
	{
		public class Input
		{
			[Json("t")] public long TowerId;
			[Json("r")] public Common.Resources Resources;
		}

		public ContributeResourcesCmd(long towerId, Common.Resources resources)
		{
			EventCategory = EventCategory.Locations;

			Init("ContributeResources", new Input { TowerId = towerId, Resources = resources });
		}

		protected override void Validate(UserReadContext user, Input input)
		{
			if (!user.Resources.IsEnough(input.Resources))
				throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enough resources");

			var inputResources = input.Resources;
			// The accepted shape requires Capacity() above zero, no biochips or black crystals,
			// gold alone if any gold is given, and uranium equal to both titanite and money within
			// double.Epsilon. So 100/100/100 passes, 100/50/100 fails, and gold alone passes
			// because all three are 0.
			if (inputResources.Capacity() <= 0
				|| inputResources.Biochips > 0
				|| inputResources.BlackCrystals > 0
				|| inputResources.GoldMoney > 0 && Math.Abs(inputResources.Capacity() - inputResources.GoldMoney) > double.Epsilon 
				|| (Math.Abs(inputResources.Uranium - inputResources.Titanite) > double.Epsilon || Math.Abs(inputResources.Uranium - inputResources.Money) > double.Epsilon)
				)
			{
				throw new ClientLogicException(ErrorCode.Generic_WrongResources, "Wrong resources");
			}

			// Invited users count as not in an alliance.
			if (!user.Alliance.UserInAlliance || user.Alliance.UserRankId == Alliances.Data.AllianceMemberRankId.Invited)
				throw new ClientLogicException(ErrorCode.Location_UserIsNotInAlliance, "User is not in alliance");

			// Non-leaders who joined less than 7 days ago are refused. A missing join date skips
			// this check.
			if (user.Alliance.UserRankId != Alliances.Data.AllianceMemberRankId.Leader && user.Alliance.UserJoinDate != null
				&& (user.Normalization.Time - user.Alliance.UserJoinDate.Value).TotalDays < 7)
			{
				throw new ClientLogicException(ErrorCode.Location_NotEnoughTimeInAllianceToContributeResources, "User is not enough time in alliance");
			}

			// Only non-gold contributions count against GetTowerUpdateLimit.
			if (Math.Abs(inputResources.GoldMoney) < double.Epsilon 
				&& user.Alliance.TowerUpdatesToday >= user.Locations.GetTowerUpdateLimit())
			{
				throw new ClientLogicException(ErrorCode.Location_ExceedDailyLimitForTowerUpdates,
					"Tower upgrade limit exceeded");
			}
		}

		protected override void PreEdit(UserEditContext user, Input input)
		{
			// Uses the same gold test as Undo, so the daily counter returns to its earlier value.
			if (Math.Abs(input.Resources.GoldMoney) < double.Epsilon)
				user.Alliance.TowerUpdatesToday++;
			
			user.Resources.Substract(input.Resources);
		}

		protected override void Edit(UserEditContext user, Input input, Common.Resources resources)
		{
			// Return claimed but not spent resources to user back
			if (input.Resources.NotEquals(resources))
			{
				// For example, if 100 of each was claimed and 60 of each accepted, 40 of each goes
				// back. From here on, input.Resources holds only the accepted amounts.
				user.Resources.Add(input.Resources.Clone().Substract(resources));
				input.Resources = resources.Clone();
			}

			// If the tower is not among the user's locations, nothing more happens and the
			// accepted resources stay deducted.
			var location = user.Locations[input.TowerId];
			if (location == null)
				return;

			var towerModel = location.GameData.TowerData;

			if (input.Resources.GoldMoney > 0)   //did it for premium by gold upgrade
			{
				// If the gold is below the price, all of it is returned and there is no upgrade.
				// Otherwise only the price is kept, the excess is refunded, and the tower's stored
				// resources are cleared, since the gold price was already lowered by them.
				var price = GetGoldUpgradePrice(towerModel);
				if (input.Resources.GoldMoney < price)
				{
					user.Resources.Add(input.Resources);
				}
				else
				{
					var revertGoldMoney = input.Resources.GoldMoney - price;
					if (revertGoldMoney > 0)
					{
						user.Resources.Add(Common.Resources.FromGoldMoney(revertGoldMoney));
					}

					input.Resources.GoldMoney = price;
					towerModel.Resources = new Common.Resources();
					towerModel.Level++;
					towerModel.AddResourcesHistory(
						new ResourceTransfer
						{
							Date = AppModel.ServerTime.UtcNow,
							UserId = user.Id,
							Resources = input.Resources.Clone(),
						});

					user.Notifications.ResourcesSentOnTower(input.TowerId, input.Resources.Clone());
				}
			}
			else
			{
				var upgradePrice = GetResourcesUpgradePrice(towerModel);

				// The check runs on a clone, so the tower is untouched if stored plus new
				// resources still fall short. In that case everything is simply stored.
				if (!towerModel.Resources.Clone().Add(input.Resources).CanSubstract(upgradePrice)) //not enough reserves.
				{
					towerModel.Resources.Add(input.Resources); //save them to tower
					towerModel.AddResourcesHistory(
						new ResourceTransfer
						{
							Date = AppModel.ServerTime.UtcNow,
							UserId = user.Id,
							Resources = input.Resources.Clone(),
						});

					user.Notifications.ResourcesSentOnTower(input.TowerId, input.Resources.Clone());
				}
				else
				{
					towerModel.Resources.Add(input.Resources);
					towerModel.Level++;
					towerModel.Resources.Substract(upgradePrice);

					// When this upgrade reaches MaximumTowerLevel, any leftover returns to the
					// user and is subtracted from the recorded amount. For example, with nothing
					// stored, 150 of each against a price of 100 returns 50 of each, and the
					// history shows 100.
					if (towerModel.Level == StaticData.Current.TowerData.MaximumTowerLevel
						&& towerModel.Resources.GetAny() > 0)
					{
						input.Resources.Substract(towerModel.Resources);
						user.Resources.Add(towerModel.Resources);
						towerModel.Resources = new Common.Resources();
					}

					towerModel.AddResourcesHistory(
						new ResourceTransfer
						{
							Date = AppModel.ServerTime.UtcNow,
							UserId = user.Id,
							Resources = input.Resources.Clone(),
						});

					user.Notifications.ResourcesSentOnTower(input.TowerId, input.Resources.Clone());
				}
			}
		}

		/// <summary>
		/// The gold price drops in proportion to the stored resources, measured against the
		/// non-gold part of the price, with a floor of 5000. For example, an entry with 20000 gold
		/// and a Capacity() 30000 above that, with 15000 stored, costs 20000 - 15000 / 30000 *
		/// 20000 = 10000. With 27000 stored it would be 2000, which is raised to 5000.
		/// </summary>
		public static double GetGoldUpgradePrice(LocationTowerData towerData)
		{
			var upgradePrice = StaticData.Current.TowerData.UpgradePrice[towerData.Level - 1];
			var price = upgradePrice.GoldMoney - towerData.Resources.Capacity() / (upgradePrice.Capacity() - upgradePrice.GoldMoney) * upgradePrice.GoldMoney;
			return price < 5000 ? 5000 : price;
		}

		/// <summary>
		/// Only the titanite, uranium and money parts of the entry are used; its gold is ignored.
		/// </summary>
		private static Common.Resources GetResourcesUpgradePrice(LocationTowerData towerData)
		{
			var upgradePrice = StaticData.Current.TowerData.UpgradePrice[towerData.Level - 1];
			return Common.Resources.FromTUM(upgradePrice.Titanite, upgradePrice.Uranium, upgradePrice.Money);
		}

		/// <summary>
		/// Reverses PreEdit using input.Resources as it stands when called.
		/// </summary>
		protected override void Undo(UserEditContext user, Input input)
		{
			if (Math.Abs(input.Resources.GoldMoney) < double.Epsilon)
				user.Alliance.TowerUpdatesToday--;

			user.Resources.Add(input.Resources);
		}
	}
}
