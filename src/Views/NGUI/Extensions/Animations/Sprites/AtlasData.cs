/*
 * Shapes for a sprite atlas description read from JSON: frames keyed by name, plus metadata with
 * the image name, size and scale.
 */
using System.Collections.Generic;
using Assets.Serialization;

namespace Assets.Views.NGUI.Extensions.Animations.Sprites
{
    public class FullAtlasData
    {
        [JsonAttribute("frames")] public Dictionary<string, SpriteFrame> Frames;
        [JsonAttribute("meta")] public AtlasMetaData MetaData;
    }

    public class AtlasMetaData
    {
        [JsonAttribute("image")] public string Image;

        [JsonAttribute("size")] public Size Size;

        [JsonAttribute("scale")] public float Scale;
    }
}
