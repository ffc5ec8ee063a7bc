using System;
using System.Collections.Generic;
using Assets.Views.NGUI.Extensions.Animations.Sprites;

namespace Assets.Views.Common.Animations
{
    /// <summary>
    /// One named sprite animation of an atlas: its frames in play order.
    /// </summary>
    [Serializable]
    public class Animation
    {
        public string Name;
        public List<SpriteFrame> Frames;
    }
}
