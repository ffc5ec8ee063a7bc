/*
 * Fills one row of alliance member statistics from a State: the member's rank icon, user note,
 * trooper count, current power and the change since last week, for one troop kind and either one
 * group or all groups. Set picks the per-group dictionaries that match KindId, then totals them
 * through GetTroopPower and GetTroopCount. It passes the two power totals to
 * SetCorrectPointsValue, which derives Changes and the rise/fall icon. For Recon, attacking
 * intelligence stats are added to the plain intelligence stats when present. Tower and city
 * defence are written only for the Defensive kind.
 */
using System;
using System.Linq;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls;

namespace Assets.ViewModel.Base.Forms.AllianceStatistics
{
	public class MemberStatisticsItemContext : SimpleContext, ISettableContext<MemberStatisticsItemContext.State>
	{
		public readonly StringProperty RankIcon = new StringProperty();
		public readonly UserNoteContext User = new UserNoteContext();
		public readonly Property<long> Troopers = new Property<long>();
		public readonly IntProperty TroopsKind = new IntProperty();
		public readonly DoubleProperty CurrentValue = new DoubleProperty();
		public readonly DoubleProperty ChangesValue = new DoubleProperty();
		public readonly DoubleProperty TowerDefence = new DoubleProperty();
		public readonly DoubleProperty AllianceCityDefence = new DoubleProperty();
		public readonly IntProperty ChangesIndicatorIcon = new IntProperty();
		private enum ChangesIndication
		{
			Rise = 0,
			Fall = 1
		}

		#region Properties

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

		#endregion

		#region ISettableContext implementation

		public void Set(State state)
		{
			var member = state.Member;

			RankId = (int)member.RankId;
			// RankId is used directly as an index into RankSprites, so every member rank must fall
			// inside that array.
			RankIcon.Set(AllianceRankIconHelper.RankSprites[RankId]);

			User.Set(state.Note);

			double power = 0;
			// A value of -1 marks missing last-week stats; SetCorrectPointsValue then reports a
			// change of zero instead of a difference.
			double lastWeekPower = -1;
			long trooperCount = 0;

			var troopsStats = member.UserTroopsStats;
			var lastWeekStats = member.UserTroopsStatsLastWeek;


			// A KindId not matched by any case leaves power and count at zero and last-week power
			// at -1.
			switch (state.KindId)
			{
				case TroopsKindId.Attacking:
					power = GetTroopPower(troopsStats.AttackPowerByGroup, state.GroupId);

					if (lastWeekStats != null)
					{
						lastWeekPower = GetTroopPower(lastWeekStats.AttackPowerByGroup, state.GroupId);
					}

					trooperCount = GetTroopCount(troopsStats.AttackPowerByGroup, state.GroupId);

					break;
				case TroopsKindId.Defensive:
					power = GetTroopPower(troopsStats.DefensivePowerByGroup, state.GroupId);

					if (lastWeekStats != null)
					{
						lastWeekPower = GetTroopPower(lastWeekStats.DefensivePowerByGroup, state.GroupId);
					}

					// Only the Defensive case writes these two properties, so other kinds leave
					// whatever values they held before.
					TowerDefence.Set(Math.Round(state.TowerDefence));
					AllianceCityDefence.Set(Math.Round(state.AllianceCityDefence));

					trooperCount = GetTroopCount(troopsStats.DefensivePowerByGroup, state.GroupId);
					break;
				case TroopsKindId.Recon:
					power = GetTroopPower(troopsStats.IntelligencePowerByGroup, state.GroupId);

					if (lastWeekStats != null)
					{
						lastWeekPower = GetTroopPower(lastWeekStats.IntelligencePowerByGroup, state.GroupId);

						// Last-week attacking intelligence is added only when last-week stats
						// exist at all, so a null lastWeekStats still leaves the -1 marker intact.
						if (lastWeekStats.AttackingIntelligencePowerByGroup != null)
						{
							lastWeekPower += GetTroopPower(lastWeekStats.AttackingIntelligencePowerByGroup, state.GroupId);
						}
					}

					trooperCount = GetTroopCount(troopsStats.IntelligencePowerByGroup, state.GroupId);

					// Both power and trooper count include the attacking intelligence stats, so
					// the Recon row counts both intelligence dictionaries.
					if (troopsStats.AttackingIntelligencePowerByGroup != null)
					{
						power += GetTroopPower(troopsStats.AttackingIntelligencePowerByGroup, state.GroupId);
						trooperCount += GetTroopCount(troopsStats.AttackingIntelligencePowerByGroup, state.GroupId);
					}
					break;
			}

			TroopsKind.Set((int)state.KindId);
			Troopers.Set(trooperCount);
			SetCorrectPointsValue(power, lastWeekPower);
		}

		/// <summary>
		/// Changes is power minus last-week power, or zero when lastWeekPower is negative. For
		/// example, power 1200 and last week 1000 give Changes 200 and the Rise icon. Power 900
		/// gives -100, the Fall icon and ChangesValue 100. Zero change also shows Fall, because
		/// only a positive value counts as Rise.
		/// </summary>
		public void SetCorrectPointsValue(double power, double lastWeekPower)
		{
			Changes = lastWeekPower >= 0 ? power - lastWeekPower : 0;
			ChangesIndicatorIcon.Set(Changes > 0 ?
				(int)ChangesIndication.Rise : (int)ChangesIndication.Fall);

			CurrentValue.Set(Math.Round(power));
			ChangesValue.Set(Math.Round(Math.Abs(Changes)));
		}

		/// <summary>
		/// A null group sums Power over every group; otherwise the group id is used as a dictionary
		/// key, and a missing key makes the indexer throw KeyNotFoundException.
		/// </summary>
		private static double GetTroopPower(System.Collections.Generic.IDictionary<int, TroopsStats> troppStatses, TroopsGroupId? troopsGroupId)
		{
			if (troopsGroupId == null)
			{
				return troppStatses.Sum(t => t.Value.Power);
			}

			return troppStatses[(int)troopsGroupId].Power;
		}

		private static long GetTroopCount(System.Collections.Generic.IDictionary<int, TroopsStats> troppStatses, TroopsGroupId? troopsGroupId)
		{
			if (troopsGroupId == null)
			{
				return troppStatses.Sum(t => t.Value.Count);
			}

			return troppStatses[(int)troopsGroupId].Count;
		}

		#endregion

		#region Nested classes

		/// <summary>
		/// Input for Set; GroupId null means all groups, and the two defence values are read only
		/// for the Defensive kind.
		/// </summary>
		public class State
		{
			public UserNote Note;
			public TroopsKindId KindId;
			public TroopsGroupId? GroupId;
			public AllianceMember Member;
			public double TowerDefence;
			public double AllianceCityDefence;
		}

		#endregion
	}
}
