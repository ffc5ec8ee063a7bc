using System.Collections.Generic;
using UnityEngine;

namespace Assets.Views.Controls.Helpers
{
    /// <summary>
    /// Sprite names of one icon set (mines, sector slots and skins, avatars), indexed by the id the
    /// callers hold. One list per type: a later instance with the same Type replaces the earlier one.
    /// </summary>
    public class GlobalSpriteNamesList : MonoBehaviour
    {
        public enum IconsListType
        {
            Mines,
            DynamicMine,
            SectorSlots,
            SectorSkins,
            Avatars,
            RaidLocations
        }

        public IconsListType Type;
        public List<string> Names = new List<string>();

        private static readonly Dictionary<IconsListType, GlobalSpriteNamesList> _items = new Dictionary<IconsListType, GlobalSpriteNamesList>();

        /// <summary>
        /// Empty when no list of that type is alive.
        /// </summary>
        public static List<string> GetIconsNames(IconsListType type)
        {
            GlobalSpriteNamesList list;
            return _items.TryGetValue(type, out list) ? list.Names : new List<string>();
        }

        protected void Awake()
        {
            _items[Type] = this;
        }

        protected void OnDestroy()
        {
            GlobalSpriteNamesList list;
            if (_items.TryGetValue(Type, out list) && list == this)
                _items.Remove(Type);
        }
    }
}
