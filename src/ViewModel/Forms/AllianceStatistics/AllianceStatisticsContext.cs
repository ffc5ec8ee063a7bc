/*
 * Builds the alliance statistics form, which lists one row per alliance member for the selected
 * troop kind, troop group and sort order. Initialize fills both drop-downs and preselects sorting
 * by rank. While the form is enabled, a change of tab or drop-down choice marks it dirty, and
 * Refresh then rebuilds every row. The tab index picks the troop kind, and the troops drop-down
 * picks the group through TroopsGroup. Sort orders the rows and publishes them through
 * StatisticsItems.
 */
using Assets.ViewModel.Base.Controls.DropDown;
namespace Assets.ViewModel.Forms.AllianceStatistics
{
	using System.Collections.Generic;
	using System.Linq;
	using Assets.Model;
	using Assets.Model.Common.Localization;
	using Assets.Model.Gameplay;
	using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
	using Assets.ViewModel.Common.Contextes;
	using Assets.ViewModel.Common.Contextes.Core;

	//FRM: ALLIANCE STATISTICS
	public class AllianceStatisticsContext : FormContext
	{
		//PROTECTED METHODS

		protected override void Initialize(UserReadContext user)
		{
			this.TitleText.Set(Localizer.Instance.Localize("forms-embassyForm-statisticsInfoTitle"));

			// The order of these keys must match the index mapping in TroopsGroup: 0 Infantry, 1
			// Armoured, 2 Artillery, 3 Aerospace.
			var troopsTypeStrings = new[]
				{
					"forms-common-troopsGroupIdInfantry",
					"forms-common-troopsOrderIdArmoured",
					"forms-common-troopsOrderIdArtillery",
					"forms-common-troopsOrderIdAerospace"
				};

			// The order of these keys must match the SortTypes values, because Sort casts the
			// selected index straight to that enum.
			var sortType = new[]
				{
					"forms-allianceStatistics-sortName",
					"forms-allianceStatistics-sortRank",
					"forms-allianceStatistics-sortTroops",
					"forms-allianceStatistics-sortForce",
					"forms-allianceStatistics-sortRise"
				};

			this.TroopsType.Set(troopsTypeStrings);
			this.SortType.Set(sortType);

			// The index and the shown text are set separately here, so both must name the same
			// entry: index 1 is Rank and matches the second key above.
			this.SortType.Index = (int)SortTypes.Rank;
			this.SortType.CurrValue.Set(Localizer.Instance.Localize("forms-allianceStatistics-sortRank"));
		}

		protected override void OnEnabled()
		{
			// OnDisabled removes these same three handlers, so each enable attaches them once and
			// repeated enabling does not stack them.
			this.TabIndex.OnChange += this.TabIndexOnOnChange;
			this.TroopsType.OnItemSelected += this.MarkAsDirty;
			this.SortType.OnItemSelected += this.MarkAsDirty;
		}

		protected override void OnDisabled()
		{
			this.TabIndex.OnChange -= this.TabIndexOnOnChange;
			this.TroopsType.OnItemSelected -= this.MarkAsDirty;
			this.SortType.OnItemSelected -= this.MarkAsDirty;
		}

		protected void TabIndexOnOnChange()
		{
			// Casts the tab number straight to TroopsKindId, so the tab order in the view must
			// follow that enum's values.
			this._troopsKindId = (TroopsKindId)this.TabIndex.Value;
			this.MarkAsDirty();
		}

		protected override void Refresh(UserReadContext user)
		{
			var stats = user.Alliance.Towers.TowerUserTroopsStats;

			var memberContexts = new List<MemberStatisticsItemContext>();
			foreach (var allianceMember in user.Alliance.Membership.Members)
			{
				// Members with no troop stats get no row, so the NoStatistics flag below can be
				// true even when the alliance has members.
				if (allianceMember.UserTroopsStats == null)
				{
					continue;
				}

				double? points = null;
				if (this._troopsKindId == TroopsKindId.Defensive)
				{
					// Sums this member's defensive power in the chosen group over every tower.
					// Each tower's entries are filtered to this user's key and their powers added.
					// For example, 120 in one tower and 80 in another give 200. Other troop kinds
					// leave the points null.
					points = stats.Select(tower => tower.Value.Where(u => u.Key == allianceMember.UserId))
						.Sum(stat => stat.Sum(t => t.Value.DefensivePowerByGroup[this.TroopsGroup].Power));
				}

				var member = new MemberStatisticsItemContext();

				// Recon ignores the troops drop-down and always uses the Aerospace group.
				member.Set(
					AppModel.UserNotes[allianceMember.UserId],
					this._troopsKindId,
					this._troopsKindId != TroopsKindId.Recon ? this.TroopsGroup : TroopsGroupId.Aerospace,
					allianceMember,
					points);

				memberContexts.Add(member);
			}

			// Show states only for def or ATK.
			this.ShowTroopsFilter.Set(this._troopsKindId != TroopsKindId.Recon);

			// When no rows were built, the method returns before Sort, so StatisticsItems is not
			// reassigned on this pass.
			this.NoStatistics.Set(memberContexts.Count == 0);

			if (memberContexts.Count == 0)
			{
				return;
			}

			this.Sort(memberContexts);
		}

		//PRIVATE METHODS

		private TroopsGroupId TroopsGroup
		{
			get
			{
				// Indexes 0 to 3 follow the troopsTypeStrings order. Any other index, such as one
				// with no selection, falls back to Infantry.
				switch (this.TroopsType.Index)
				{
					case 0:
						return TroopsGroupId.Infantry;

					case 1:
						return TroopsGroupId.Armoured;

					case 2:
						return TroopsGroupId.Artillery;

					case 3:
						return TroopsGroupId.Aerospace;
				}

				return TroopsGroupId.Infantry;
			}
		}

		private void Sort(IEnumerable<MemberStatisticsItemContext> items)
		{
			// Name and Rank sort ascending, while troop count, power and rise sort largest first.
			// An index outside 0 to 4 matches no case, and then StatisticsItems is not set.
			switch ((SortTypes)this.SortType.Index)
			{
				case SortTypes.Name:
					this.StatisticsItems.Set(items.OrderBy(u => u.Name.Value));
					break;

				case SortTypes.Power:
					this.StatisticsItems.Set(items.OrderByDescending(u => u.CurrentValue.Value));
					break;

				case SortTypes.Rank:
					this.StatisticsItems.Set(items.OrderBy(u => u.RankId));
					break;

				case SortTypes.ChangingRise:
					this.StatisticsItems.Set(items.OrderByDescending(u => u.Changes));
					break;

				case SortTypes.TroopsCount:
					this.StatisticsItems.Set(items.OrderByDescending(u => u.Troopers.Value));
					break;
			}
		}

		/// <summary>
		/// Set only by TabIndexOnOnChange, and read by Refresh to choose the troop kind.
		/// </summary>
		private TroopsKindId _troopsKindId;

		//INNER

		public enum SortTypes
		{
			Name = 0,
			Rank = 1,
			TroopsCount = 2,
			Power = 3,
			ChangingRise = 4
		}

		//PUBLIC FIELDS

		public readonly DropDownContext TroopsType = new DropDownContext();
		public readonly DropDownContext SortType = new DropDownContext();
		public readonly BoolProperty NoStatistics = new BoolProperty();
		public readonly BoolProperty ShowTroopsFilter = new BoolProperty();
		public readonly IntProperty TabIndex = new IntProperty();
		public readonly Collection<MemberStatisticsItemContext> StatisticsItems = new Collection<MemberStatisticsItemContext>();
	}
}
