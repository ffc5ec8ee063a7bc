/*
 * Editable permission wrapper: stores a per-rank permission map into the alliance game data that
 * the read-only base consults.
 */
using System.Collections.Generic;
using Assets.Model.Gameplay.Alliances.Data;

namespace Assets.Model.Gameplay.Alliances
{
	public class AlliancePermissionWrapper : AlliancePermissionWrapperReadOnly
	{
		/// <summary>
		/// A null map is ignored, leaving existing permissions unchanged. The dictionary is stored
		/// by reference, so the caller's later edits to it show through. GameData must already have
		/// been set by UpdateImpl.
		/// </summary>
		public void SetPermissions(Dictionary<AllianceMemberRankId, AlliancePermissionType> permissions)
		{
			if (permissions == null)
			{
				return;
			}
			if (GameData.PermissionData == null)
			{
				GameData.PermissionData = new AlliancePermissionData();
			}
			GameData.PermissionData.PermissionByRank = permissions;
		}
	}
}
