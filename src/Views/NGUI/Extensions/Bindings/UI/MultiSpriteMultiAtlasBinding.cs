using System.Collections.Generic;

namespace Assets.Views.NGUI.Extensions.Bindings.UI
{
    /// <summary>
    /// Picks, among several atlases, the one that holds a sprite.
    /// </summary>
    public static class MultiSpriteMultiAtlasBinding
    {
        /// <summary>
        /// The first atlas that has the sprite, else null.
        /// </summary>
        public static UIAtlas GetUiAtlas(List<UIAtlas> atlases, string spriteName)
        {
            if (atlases == null)
                return null;
            foreach (var atlas in atlases)
            {
                if (atlas != null && atlas.GetSprite(spriteName) != null)
                    return atlas;
            }
            return null;
        }
    }
}
