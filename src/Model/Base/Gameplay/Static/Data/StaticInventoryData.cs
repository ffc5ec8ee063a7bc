/*
 * Holds inventory slot definitions and item lookups. Cache must run before GetSlot or the group
 * and rareness lookup. It indexes slots by id and lists the ids of active slots. It rebuilds
 * InventoryItemById from every scene object type in StaticData.Current that has InventoryItemInfo,
 * replacing whatever was deserialized into that field. It also groups those types by item group
 * and rareness. GetSlots scans the raw slot list, so it works without Cache.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Serialization;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Inventory.Data;

using InventoryItemGroup = Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info.InventoryItemGroup;

using Assets.Model.Gameplay.Static;
namespace Assets.Model.Base.Gameplay.Static.Data
{
    public class StaticInventoryData
    {
        #region serialization

        [Json("is")]
        public List<InventorySlotInfo> InventorySlots;

        [Json("ii")]
        public Dictionary<long, SceneObjectType> InventoryItemById;

        #endregion


        #region runtime

        [JsonSkip]
        public List<int> ActiveInventorySlotsIds;

        /// <summary>
        /// Keys are the same technology ids that StaticBlackMarketData maps inventory chests to.
        /// Each tier's list adds one group id to the previous tier's, so 1065 gives {0, 4, 2}.
        /// </summary>
        [JsonSkip]
        public  Dictionary<int, List<int>> AffectedTroopsGroupIdsByTier = new Dictionary<int, List<int>>()
                                                                             {
                                                                                 {1058, new List<int> {0}},
                                                                                 {1062, new List<int> {0, 4}},
                                                                                 {1065, new List<int> {0, 4, 2}},
                                                                                 {1070, new List<int> {0, 4, 2, 6}},
                                                                             };


        /// <summary>
        /// Maps group id, then rareness as int, to the list of scene object types in
        /// StaticData.Current order.
        /// </summary>
        private Dictionary<int,Dictionary<int,List<SceneObjectType>>> _itemTypeByGroupAndRareness;

        /// <summary>
        /// Null until Cache runs, so GetSlot throws NullReferenceException before then.
        /// </summary>
        private Dictionary<long, InventorySlotInfo> _slotById;

        #endregion

        public void Cache()
        {
            _slotById = new Dictionary<long, InventorySlotInfo>();
            InventoryItemById = new Dictionary<long, SceneObjectType>();
            _itemTypeByGroupAndRareness = new Dictionary<int, Dictionary<int, List<SceneObjectType>>>(); 
            ActiveInventorySlotsIds = new List<int>();
            foreach (var slot in InventorySlots)
            {
                // Add throws on a duplicate slot id.
                _slotById.Add(slot.Id,slot);
                if (slot.IsActive())
                {
                    ActiveInventorySlotsIds.Add(slot.Id);
                }
            }

            // Requires StaticData.Current.SceneObjectTypes to be loaded; a duplicate Id among
            // inventory items throws on Add.
            foreach (var sot in StaticData.Current.SceneObjectTypes.Where(sot=>sot.InventoryItemInfo != null))
            {
                InventoryItemById.Add(sot.Id, sot);

                var group = (int)sot.InventoryItemInfo.Group;
                var rareness = sot.InventoryItemInfo.Rareness;
                if (!_itemTypeByGroupAndRareness.ContainsKey(group))
                {
                    _itemTypeByGroupAndRareness.Add(group,new Dictionary<int, List<SceneObjectType>>{{(int)rareness,new List<SceneObjectType>{sot}}});
                } 
                else if (!_itemTypeByGroupAndRareness[group].ContainsKey((int)rareness))
                {
                    _itemTypeByGroupAndRareness[group].Add((int)rareness,new List<SceneObjectType>{sot});
                }
                else
                {
                    _itemTypeByGroupAndRareness[group][(int)rareness].Add(sot);
                }
            }
        }

        public InventorySlotInfo GetSlot(long id)
        {
            return _slotById.ContainsKey(id) ? _slotById[id] : null;
        }

        /// <summary>
        /// Linear scan in list order that returns an empty list, never null, when InventorySlots is
        /// null.
        /// </summary>
        public List<InventorySlotInfo> GetSlots(InventorySlotKind kind)
        {
            var result = new List<InventorySlotInfo>();
            if (InventorySlots == null)
            {
                return result;
            }
            foreach (var slot in InventorySlots)
            {
                if (slot.Kind == kind)
                {
                    result.Add(slot);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns null before Cache, when the group or rareness has no entry, or when no type in
        /// that list has RequiredTier equal to tier. Types with a null RequiredTier never match.
        /// With several matches, the one added first wins.
        /// </summary>
        public SceneObjectType GetInventoryItem(InventoryItemGroup group, InventoryItemRareness rareness, int tier)
        {
            if (_itemTypeByGroupAndRareness == null)
            {
                return null;
            }
            Dictionary<int, List<SceneObjectType>> grList;
            
            List<SceneObjectType> rList;
            if (_itemTypeByGroupAndRareness.TryGetValue((int) group, out grList)
                && grList.TryGetValue((int)rareness,out rList))
            {
                var sceneObjectType =
                    rList.FirstOrDefault(i => i.InventoryItemInfo.RequiredTier == tier && i.InventoryItemInfo.RequiredTier != null);
                return sceneObjectType;
            }
            return null;
        }

        /// <summary>
        /// Reads the deserialized map before Cache and the rebuilt one after it; returns null for
        /// unknown ids.
        /// </summary>
        public SceneObjectType GetInventoryItem(long id)
        {
            return InventoryItemById.ContainsKey(id) ? InventoryItemById[id] : null;
        }
    }
}
