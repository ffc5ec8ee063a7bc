/*
 * Holds the frames of several sprite animations that share one material texture, and builds them
 * from a JSON atlas description. LoadData groups frame entries by the animation name encoded in
 * each key, sorts each group by frame number, and refills the animation list. The material setter
 * resets the cached premultiplied-alpha flag, so PremultipliedAlpha reads the shader again on its
 * next access. Name lookups and the info properties treat a null list as no atlas loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Assets.Views.NGUI.Extensions.Animations.Sprites;
using Assets.Serialization;
using JsonMain = Assets.Serialization.JsonC;

namespace Assets.Views.Common.Animations
{
    public class AnimationAtlas : MonoBehaviour
    {
        [HideInInspector,
        SerializeField]
        private Material _material; // material with correct texture. Every animation is part of the texture from this material.

        [HideInInspector,
        SerializeField] // for all animations available in this atlas. BAKED
        private List<Animation> _allAnimations; // all animation for the atlas

        [SerializeField, HideInInspector] // for debugging purposes
        private int _totalFramesCount;

        [HideInInspector,
        SerializeField]
        private float _pixelSize = 1f;

        /// <summary>
        /// Cached premultiplied-alpha flag: -1 means not computed yet, 0 means no, and 1 means yes.
        /// </summary>
        private int _pma = -1;

        public Material SpriteMaterial
        {
            get { return _material; }
            set
            {
                // Clearing the material also drops every loaded animation and resets the scale and
                // the frame count.
                if (value == null && _material != null)
                {
                    _pma = -1;
                    _material = null;
                    _allAnimations = null; // bye bye animations
                    _pixelSize = 1;
                    _totalFramesCount = 0;
                    MarkAsChanged();
                    return;
                }
                if (_material == null)
                {
                    // On first assignment the flag is reset so PremultipliedAlpha reads the shader
                    // of the new material.
                    _pma = -1;
                    _material = value;
                }
                else
                {
                    MarkAsChanged();
                    _pma = -1; // flush PMA value
                    _material = value;
                    MarkAsChanged();
                }
            }
        }

        public bool PremultipliedAlpha
        {
            get
            {
                if (_pma == -1)
                    _pma = SpriteMaterial != null && SpriteMaterial.shader != null && SpriteMaterial.shader.name.Contains("Premultiplied") ? 1 : 0;
                return _pma == 1;
            }
        }

        public string BriefInfo
        {
            get
            {
                if (_allAnimations == null)
                    return "No atlas loaded";
                if (_allAnimations.Count == 0)
                    return "Atlas is empty";
                return string.Format("Atlas loaded. Animations: {0}, total frames: {1}", _allAnimations.Count, _totalFramesCount);
            }
        }

        public IEnumerable<string> GetAnimationNames()
        {
            // Returns null rather than an empty sequence when there are no animations.
            if (_allAnimations == null || _allAnimations.Count == 0)
                return null;
            return _allAnimations.Select(anim => anim.Name);
        }

        public int AnimationsCount
        {
            get
            {
                return _allAnimations == null ? 0 : _allAnimations.Count;
            }
        }

        public Texture Texture
        {
            get
            {
                return _material != null ? _material.mainTexture : null;
            }
        }

        public float PixelSize
        {
            get
            {
                return _pixelSize;
            }
        }

        public Animation GetAnimation(string layerName)
        {
            if (string.IsNullOrEmpty(layerName) || _allAnimations == null)
                return null;
            // Linear search that returns the first animation with exactly that name, or null.
            return _allAnimations.FirstOrDefault(a => a.Name == layerName);
        }

        public void MarkAsChanged()
        {
        }

        public void LoadData(string json)
        {
            if (string.IsNullOrEmpty(json))
                return;

            var data = JsonMain.FromJsonStr<FullAtlasData>(json);
            if (data == null || data.Frames == null)
                return;
            // Frame count and scale are set before any key is checked, so a bad key that throws
            // below leaves them updated while the old animation list remains.
            _totalFramesCount = data.Frames.Count;
            _pixelSize = data.MetaData.Scale;
            var dict = new Dictionary<string, Animation>();
            foreach (var f in data.Frames)
            {
                var parts = f.Key.Split('/');
                if (parts.Length < 2)
                    throw new Exception("Wrong atlas frame naming");
                // Two parts are read as name/index, and more as prefix/name/index with the rest
                // ignored; for example, run/3 and hero/run/3 both add frame 3 to animation run. A
                // non-numeric index makes int.Parse throw.
                var name = parts.Length == 2 ? parts[0] : parts[1];
                var frameIndex = int.Parse(parts.Length == 2 ? parts[1] : parts[2]);
                Animation anim;
                if (!dict.TryGetValue(name, out anim))
                {
                    anim = new Animation { Frames = new List<SpriteFrame>(), Name = name };
                    dict[name] = anim;
                }
                // The parsed number is stored on the frame itself so that the sort below can order
                // by it.
                f.Value.FrameIndex = frameIndex;
                anim.Frames.Add(f.Value);
            }

            // An existing list object is reused and refilled rather than replaced.
            if (_allAnimations == null)
                _allAnimations = new List<Animation>(dict.Count);
            else
            {
                _allAnimations.Clear();
                _allAnimations.Capacity = dict.Count;
            }

            // Frames are ordered by number, not by their JSON order, so keys numbered 2, 10 and 1
            // give frames 1, 2, 10; gaps in the numbering are kept.
            var comparison = new Comparison<SpriteFrame>((a, b) => a.FrameIndex.CompareTo(b.FrameIndex));
            foreach (var kv in dict)
            {               
                kv.Value.Frames.Sort(comparison);
                _allAnimations.Add(kv.Value);
            }		
        }
    }

    /// <summary>
    /// Shape of the atlas JSON: a frames object keyed by frame path, and a meta object whose Scale
    /// becomes the pixel size.
    /// </summary>
    public class FullAtlasData
    {
        [JsonAttribute("frames")]
        public Dictionary<string, SpriteFrame> Frames; // frame into full file name

        [JsonAttribute("meta")]
        public AtlasMetaData MetaData; // some helper data
    }
}
