using System.Collections.Generic;
using UnityEngine;

namespace Assets.Views.Controls.Helpers
{
    /// <summary>
    /// Holds the atlases of one kind (sector, global map) while it is alive, so that views can
    /// find the atlas holding a sprite by the sprite's name. The latest live holder of a kind
    /// answers.
    /// </summary>
    public abstract class AtlasHolderBehavior : MonoBehaviour
    {
        public enum AtlasTypes
        {
            Sector,
            GlobalMap
        }

        private static readonly Dictionary<AtlasTypes, AtlasHolderBehavior> Holders = new Dictionary<AtlasTypes, AtlasHolderBehavior>();

        public List<UIAtlas> Atlases = new List<UIAtlas>();

        public abstract AtlasTypes AtlasesType { get; }

        /// <summary>
        /// Null when no holder of that kind is alive.
        /// </summary>
        public static AtlasHolderBehavior GetHolderByType(AtlasTypes type)
        {
            AtlasHolderBehavior holder;
            return Holders.TryGetValue(type, out holder) ? holder : null;
        }

        /// <summary>
        /// The first of the atlases that has the sprite, or null.
        /// </summary>
        public UIAtlas GetAtlas(string spriteName)
        {
            foreach (var atlas in Atlases)
                if (atlas != null && atlas.GetSprite(spriteName) != null)
                    return atlas;
            return null;
        }

        public UISpriteData GetSpriteData(string spriteName)
        {
            var atlas = GetAtlas(spriteName);
            return atlas == null ? null : atlas.GetSprite(spriteName);
        }

        protected void Awake()
        {
            Holders[AtlasesType] = this;
        }

        protected void OnDestroy()
        {
            if (GetHolderByType(AtlasesType) == this)
                Holders.Remove(AtlasesType);
        }
    }
}
