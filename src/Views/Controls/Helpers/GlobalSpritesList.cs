using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Views.Controls.Helpers
{
    /// <summary>
    /// Sprites of one set with their frame name and size, indexed by the id the callers hold. One
    /// list per type: a later instance with the same Type replaces the earlier one.
    /// </summary>
    public class GlobalSpritesList : MonoBehaviour
    {
        public enum SpritesType
        {
            GlobalMapEmptiness
        }

        [Serializable]
        public class SpriteData
        {
            public string FrameName;
            public int Width;
            public int Height;
        }

        public SpritesType Type;
        public List<SpriteData> Sprites = new List<SpriteData>();

        private static readonly Dictionary<SpritesType, GlobalSpritesList> _items = new Dictionary<SpritesType, GlobalSpritesList>();

        /// <summary>
        /// Null when no list of that type is alive.
        /// </summary>
        public static List<SpriteData> GetsSprites(SpritesType type)
        {
            GlobalSpritesList list;
            return _items.TryGetValue(type, out list) ? list.Sprites : null;
        }

        protected void Awake()
        {
            _items[Type] = this;
        }

        protected void OnDestroy()
        {
            GlobalSpritesList list;
            if (_items.TryGetValue(Type, out list) && list == this)
                _items.Remove(Type);
        }
    }
}
