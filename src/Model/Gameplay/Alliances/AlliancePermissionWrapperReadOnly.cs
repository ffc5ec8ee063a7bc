/*
 * Answers whether a rank may perform an action, using the alliance's own permission map when it
 * has one and the static default map otherwise.
 */
using Assets.Model.Gameplay.Alliances.Data;
using Assets.Model.Gameplay.Static;

namespace Assets.Model.Gameplay.Alliances
{
	public abstract class AlliancePermissionWrapperReadOnly : IAllianceWrapper
	{
		protected AllianceGameData GameData;

		void IAllianceWrapper.UpdateImpl(Alliance alliance)
		{
			// Must run before HasPermission, which reads GameData without a null check.
			GameData = UpdatableUtils.MustBeUpdatable(alliance.GameData);
		}

		public bool HasPermission(AllianceMemberRankId rank, AlliancePermissionType actionType)
		{
			if (rank == AllianceMemberRankId.Leader) // Лидер имеет все права
			{
				return true;
			}

			// The alliance map wins only when both PermissionData and its map are present;
			// otherwise the static defaults apply.
			var permission = GameData.PermissionData != null && GameData.PermissionData.PermissionByRank != null
			                 	? GameData.PermissionData.PermissionByRank
			                 	: StaticData.Current.AllianceData.PermissionByRank;

			if (permission == null || !permission.ContainsKey(rank))
			{
				return false;
			}

			var rankPermission = permission[rank];
			// A flag test that returns true when any bit of actionType is set for the rank.
			// Example: rank mask 5 and action 4 give 4, so true; action 2 gives 0, so false.
			return (rankPermission & actionType) != 0;
		}
	}
}
