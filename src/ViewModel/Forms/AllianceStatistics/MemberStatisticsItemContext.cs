/*
 * Holds one member's row in the alliance statistics list. Set fills the row from the member's
 * rank, the member's user note and the troop stats for the chosen kind and group. For Defensive
 * rows it also adds the tower defence total. SetCorrectPointsValue turns the current power and
 * last week's power into a rounded value and a change with a rise or fall marker. The list form
 * sorts rows by the Changes and RankId properties.
 */
namespace Assets.ViewModel.Forms.AllianceStatistics
{
	using System;
	using Assets.Model.Common.Localization;
	using Assets.Model.Gameplay.Alliances.Data;
	using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
	using Assets.Model.Gameplay.Users.Notes;
	using Assets.ViewModel.Common.Contextes;
	using Assets.ViewModel.Common.Contextes.Core;
	using Assets.ViewModel.Controls;

	public class MemberStatisticsItemContext : SimpleContext
	{
		private enum ChangesIndication
		{
			Rise = 0,
			Fall = 1
		}

		public void Set(UserNote userNote, TroopsKindId troopsKind, TroopsGroupId troopsGroupId, AllianceMember user, double? towerDefence)
		{
			this.RankId = (int)user.RankId;
			this.RankIcon.Set(AllianceRankIconHelper.RankSprites[user.RankId]);
			this.Name.Set(userNote.SectorName);
			this.AvatarContext.Set(userNote);

			var playerPower = 0d;
			// -1 is the marker for "no last-week data". SetCorrectPointsValue then reports no
			// change.
			var lastWeekPowerValue = -1d;
			long count = 0;

			// Each case reads the same group from that kind's power table: current power, last
			// week's power when it exists, a label, and the unit count. A kind outside these three
			// cases leaves power 0 and no last-week value.
			switch (troopsKind)
			{
				case TroopsKindId.Attacking:
					playerPower = user.UserTroopsStats.AttackPowerByGroup[troopsGroupId].Power;
					if (user.UserTroopsStatsLastWeek != null)
					{
						lastWeekPowerValue = user.UserTroopsStatsLastWeek.AttackPowerByGroup[troopsGroupId].Power;
					}

					this.StatisticsTypeLabel.Set(Localizer.Instance.Localize("forms-unitInfo-attackLabel"));
					count = user.UserTroopsStats.AttackPowerByGroup[troopsGroupId].Count;
					break;

				case TroopsKindId.Defensive:
					playerPower = user.UserTroopsStats.DefensivePowerByGroup[troopsGroupId].Power;
					if (user.UserTroopsStatsLastWeek != null)
					{
						lastWeekPowerValue = user.UserTroopsStatsLastWeek.DefensivePowerByGroup[troopsGroupId].Power;
					}

					// Only Defensive rows receive the tower total, rounded to a whole number.
					// Otherwise TowerDefence keeps its previous value, and the flag set below
					// hides it.
					if (towerDefence != null)
					{
						this.TowerDefence.Set(Math.Round(towerDefence.Value));
					}

					this.StatisticsTypeLabel.Set(Localizer.Instance.Localize("forms-unitInfo-defenseLabel"));
					count = user.UserTroopsStats.DefensivePowerByGroup[troopsGroupId].Count;
					break;

				case TroopsKindId.Recon:
					playerPower = user.UserTroopsStats.IntelligencePowerByGroup[troopsGroupId].Power;
					if (user.UserTroopsStatsLastWeek != null)
					{
						lastWeekPowerValue = user.UserTroopsStatsLastWeek.IntelligencePowerByGroup[troopsGroupId].Power;
					}

					this.StatisticsTypeLabel.Set(Localizer.Instance.Localize("forms-unitInfo-reconLabel"));
					count = user.UserTroopsStats.IntelligencePowerByGroup[troopsGroupId].Count;
					break;
			}

			this.ShowTowerDefenceValue.Set(troopsKind == TroopsKindId.Defensive);

			this.TroopsKind.Set((int)troopsKind);
			this.Troopers.Set(count);
			this.SetCorrectPointsValue(playerPower, lastWeekPowerValue);

			// A member with no map position shows an empty string.
			this.Position.Set(userNote.MapPos == null ? string.Empty : userNote.MapPos.ToString());
		}

		public void SetCorrectPointsValue(double power, double lastWeekPower)
		{
			// A last-week power below zero means no history, so the change is 0. A last-week power
			// of exactly 0 is compared normally. For example, 1250.4 now and 1000 last week give
			// Changes 250.4, a Rise marker, CurrentValue 1250 and ChangesValue 250.
			this.Changes = lastWeekPower < 0 ? 0 : power - lastWeekPower;

			// The int cast truncates, so a change between -1 and 1, such as 0.6, hides the
			// indicator. The Rise or Fall branch below still runs for it.
			this.ShowChanges.Set((int)this.Changes != 0);

			// When Changes is exactly 0, neither branch runs, and the icon and text keep their
			// earlier values. For example, 800 now against 1000 last week gives -200, which shows
			// Fall with ChangesValue 200.
			if (this.Changes > 0)
			{
				this.ChangesIndicatorIcon.Set((int)ChangesIndication.Rise);
				this.StatisticsIndicationtext.Set(Localizer.Instance.Localize("forms-allianceMemberStatistics-rise"));
			}
			else if (this.Changes < 0)
			{
				this.ChangesIndicatorIcon.Set((int)ChangesIndication.Fall);
				this.StatisticsIndicationtext.Set(Localizer.Instance.Localize("forms-allianceMemberStatistics-fall"));
			}

			this.CurrentValue.Set(Math.Round(power));
			this.ChangesValue.Set(Math.Round(Math.Abs(this.Changes)));
		}

		public double Changes
		{
			get;
			private set;
		}

		public int RankId
		{
			get;
			private set;
		}

		//PUBLIC FIELDS

		public readonly StringProperty RankIcon = new StringProperty();
		public readonly AvatarContext AvatarContext = new AvatarContext();
		public readonly StringProperty Name = new StringProperty();
		public readonly StringProperty Position = new StringProperty();
		public readonly Property<long> Troopers = new Property<long>();
		public readonly IntProperty TroopsKind = new IntProperty();
		public readonly StringProperty StatisticsTypeLabel = new StringProperty();
		public readonly DoubleProperty CurrentValue = new DoubleProperty();
		public readonly DoubleProperty ChangesValue = new DoubleProperty();
		public readonly DoubleProperty TowerDefence = new DoubleProperty();
		public readonly StringProperty StatisticsIndicationtext = new StringProperty();
		public readonly IntProperty ChangesIndicatorIcon = new IntProperty();
		public readonly BoolProperty ShowChanges = new BoolProperty();
		public readonly BoolProperty ShowTowerDefenceValue = new BoolProperty();
		public MemberStatisticsItemContext() { }
	}
}
