using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Views.NGUI.Controls.MainScene.Map
{
    /// <summary>
    /// Holds the native sprites of the map items below it; items look their sprite up by name.
    /// </summary>
    public class NativeSpriteHolder : MonoBehaviour
    {
        public List<Sprite> Sprites = new List<Sprite>();

        /// <summary>
        /// Null when no sprite has that name.
        /// </summary>
        public Sprite GetSprite(string spriteName)
        {
            return Sprites.FirstOrDefault(s => s != null && s.name == spriteName);
        }
    }
}
