/*
 * Holds one alliance rank's row in the permissions editor. Set loads the rank, its icon and
 * localized name, four permission flags, and whether the row may be edited. The click handlers
 * flip a flag only when the row is editable and the rank is not Leader. GetPermission reads a flag
 * back by permission type and returns false for any other type.
 */
using System;
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Forms.AllianceStatistics;

namespace Assets.ViewModel.Forms.RanksPermissions
{
	public class RankPermissionsItemContext : SimpleContext
	{
		public readonly BoolProperty CanChangeDiplomacy = new BoolProperty();

		public readonly BoolProperty CanSeeStatistics = new BoolProperty();

		public readonly BoolProperty CanUseAntigen = new BoolProperty();

		public readonly BoolProperty CanWriteToAllianceBoard = new BoolProperty();

		public readonly StringProperty SpriteName = new StringProperty();

		public readonly StringProperty Rank = new StringProperty();

		private AllianceMemberRankId _rankId;

		/// <summary>
		/// Given by Set. Together with the rank id it gates every toggle handler.
		/// </summary>
		private bool _rankMayBeChanged;

		public AllianceMemberRankId RankId
		{
			get
			{
				return this._rankId;
			}
		}

		/// <summary>
		/// Overwrites every field and property, so the same row can be loaded with another rank.
		/// </summary>
		public void Set(AllianceMemberRankId rankId, bool deplomacy, bool statistics, bool antigen, bool board, bool changeable)
		{
			this._rankMayBeChanged = changeable;
			this._rankId = rankId;
			this.SpriteName.Set(AllianceRankIconHelper.RankSprites[this._rankId]);
			// The name key comes from the lowercased enum name; for example, Leader gives
			// ranks-leader.
			this.Rank.Set(Localizer.Instance.Localize(string.Format("ranks-{0}", rankId.ToString().ToLower())));
			this.CanChangeDiplomacy.Set(deplomacy);
			this.CanSeeStatistics.Set(statistics);
			this.CanUseAntigen.Set(antigen);
			this.CanWriteToAllianceBoard.Set(board);
		}

		/// <summary>
		/// Returns the current values, including any toggles made through the click handlers.
		/// </summary>
		public bool GetPermission(AlliancePermissionType type)
		{
			bool value;
			switch (type)
			{
			case AlliancePermissionType.Diplomatic:
				value = this.CanChangeDiplomacy.Value;
				break;
			case AlliancePermissionType.Statistics:
				value = this.CanSeeStatistics.Value;
				break;
			case AlliancePermissionType.Antigen:
				value = this.CanUseAntigen.Value;
				break;
			case AlliancePermissionType.AllianceBoard:
				value = this.CanWriteToAllianceBoard.Value;
				break;
			default:
				value = false;
				break;
			}
			return value;
		}

		/// <summary>
		/// Leader permissions stay fixed even when the row is marked changeable.
		/// </summary>
		public void OnChangeDiplomacyClick()
		{
			bool canToggle = this._rankId != AllianceMemberRankId.Leader && this._rankMayBeChanged;
			if (canToggle)
			{
				this.CanChangeDiplomacy.Set(!this.CanChangeDiplomacy.Value);
			}
		}

		public void OnStatisticsClick()
		{
			bool canToggle = this._rankId != AllianceMemberRankId.Leader && this._rankMayBeChanged;
			if (canToggle)
			{
				this.CanSeeStatistics.Set(!this.CanSeeStatistics.Value);
			}
		}

		public void OnAntigenClick()
		{
			bool canToggle = this._rankId != AllianceMemberRankId.Leader && this._rankMayBeChanged;
			if (canToggle)
			{
				this.CanUseAntigen.Set(!this.CanUseAntigen.Value);
			}
		}

		public void OnAllianceBoardClick()
		{
			bool canToggle = this._rankId != AllianceMemberRankId.Leader && this._rankMayBeChanged;
			if (canToggle)
			{
				this.CanWriteToAllianceBoard.Set(!this.CanWriteToAllianceBoard.Value);
			}
		}
	}
}
