/*
 * Writable view of an alliance's tower data, reached through AllianceWrapper.Towers. Setting the
 * permitted-members list creates the tower data when it is missing. Setting troop stats does
 * nothing without tower data. So if both must be stored, set the list first.
 */
using System.Collections.Generic;
using Assets.Model.Gameplay.Alliances.Data;

namespace Assets.Model.Gameplay.Alliances
{
    public class AllianceTowerWrapper : AllianceTowerWrapperReadOnly
    {
        public new List<long> MembersPermittedToReturnTowerTroops
        {
            // Unlike the base getter, this can return null when TowerData holds no list.
            get { return GameData.TowerData == null ? new List<long>() : GameData.TowerData.MembersPermittedToReturnTowerTroops; }
            set
            {
                if (GameData.TowerData == null)
                    GameData.TowerData = new AllianceTowerData();
                GameData.TowerData.MembersPermittedToReturnTowerTroops = value;
            }
        }
        public new Dictionary<long, Dictionary<long, AllianceUserTroopsStats>> TowerUserTroopsStats
        {
            // When no stats are stored, the base returns a fresh empty dictionary, so changes made
            // to it are lost.
            get { return base.TowerUserTroopsStats; }
            set
            {
                if (GameData.TowerData == null)
                    return;
                GameData.TowerData.TowerUserTroopsStats = value;
            }
        }
    }
}
