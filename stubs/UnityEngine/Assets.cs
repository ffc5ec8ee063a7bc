// Stands in for the engine's assets (textures, materials, shaders, meshes, fonts, text, sounds, bundles) and rendering calls: no renderer, plain placeholders.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    public class Texture2D : Texture
    {
        private Color[] _pixels = new Color[0];

        public Texture2D() { }

        public Texture2D(int width, int height)
        {
            Resize(width, height);
        }

        public Color[] GetPixels() { return (Color[])_pixels.Clone(); }

        public void SetPixels(Color[] colors)
        {
            if (colors.Length != _pixels.Length) throw new ArgumentException("Array size must be at least width*height");
            _pixels = (Color[])colors.Clone();
        }

        public bool Resize(int width, int height)
        {
            this.width = width;
            this.height = height;
            _pixels = new Color[width * height];
            return true;
        }

        // There is no graphics device to upload to.
        public void Apply() { }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
        }

        // There is no graphics device holding it.
        public void Release() { }
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        Depth = 1,
        ARGBHalf = 2,
        Default = 7
    }

    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
        Trilinear = 2
    }

    public class Sprite : Object
    {
        public Rect rect { get; internal set; }
    }

    public class Shader : Object
    {
        // No shaders are shipped: a named placeholder.
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> _properties = new Dictionary<string, object>();

        public Material(Shader shader) { this.shader = shader; }

        public Shader shader { get; set; }
        public int renderQueue { get; set; }
        public Texture mainTexture { get; set; }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        /// <summary>
        /// True only after a value was set under the name, where Unity asks whether the shader
        /// declares the property.
        /// </summary>
        public bool HasProperty(string propertyName) { return _properties.ContainsKey(propertyName); }
        public void SetColor(string propertyName, Color color) { _properties[propertyName] = color; }
        public Color GetColor(string propertyName) { object v; return _properties.TryGetValue(propertyName, out v) ? (Color)ToVector(v) : Color.white; }
        public void SetVector(string propertyName, Vector4 vector) { _properties[propertyName] = vector; }
        public Vector4 GetVector(string propertyName) { object v; return _properties.TryGetValue(propertyName, out v) ? ToVector(v) : Vector4.zero; }
        public void SetFloat(string propertyName, float value) { _properties[propertyName] = value; }
        public void SetInt(string propertyName, int value) { _properties[propertyName] = (float)value; }

        private static Vector4 ToVector(object v)
        {
            if (v is Color) return (Color)v;
            if (v is Vector4) return (Vector4)v;
            return new Vector4((float)v, 0f, 0f, 0f);
        }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; }
        public int[] triangles { get; set; }
        public Color[] colors { get; set; }
        public Vector2[] uv { get; set; }
        public Bounds bounds { get; private set; }

        public void Clear() { vertices = null; triangles = null; colors = null; uv = null; bounds = new Bounds(); }

        public void RecalculateBounds()
        {
            if (vertices == null || vertices.Length == 0) { bounds = new Bounds(); return; }
            Bounds b = new Bounds(vertices[0], Vector3.zero);
            foreach (Vector3 v in vertices) b.Encapsulate(v);
            bounds = b;
        }

        // There is no graphics device.
        public void UploadMeshData(bool markNoLogerReadable) { }
        public void MarkDynamic() { }
    }

    public struct CharacterInfo
    {
        public Rect uv;
        public int advance;
        public bool flipped;
        public int minX;
        public int maxX;
        public int minY;
        public int maxY;
    }

    public enum FontStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        BoldAndItalic = 3
    }

    public class Font : Object
    {
        /// <summary>
        /// Never raised here, where Unity raises it when a font's texture is rebuilt.
        /// </summary>
        public static event Action<Font> textureRebuilt;

        public Material material { get; set; }

        // No glyphs are shipped: no character has a place in the font texture.
        public bool GetCharacterInfo(char ch, out CharacterInfo info, int size, FontStyle style)
        {
            info = new CharacterInfo();
            return false;
        }

        /// <summary>
        /// Adds no glyphs, so GetCharacterInfo still answers false after it, unlike Unity.
        /// </summary>
        public void RequestCharactersInTexture(string characters, int size, FontStyle style) { }
    }

    public class TextAsset : Object
    {
        private byte[] _bytes = new byte[0];

        public string text { get { return Encoding.UTF8.GetString(_bytes); } }
        public byte[] bytes { get { return _bytes; } internal set { _bytes = value; } }
        public override string ToString() { return text; }
    }

    public class AudioClip : Object
    {
        /// <summary>
        /// Always zero, where Unity gives the clip's length in seconds.
        /// </summary>
        public float length { get { return 0f; } }
    }

    public class AssetBundle : Object
    {
        internal byte[] data;

        // Bundles hold art that is not shipped: each asset is a blank placeholder of the asked type.
        public AssetBundleRequest LoadAsync(string name, Type type)
        {
            AssetBundleRequest request = new AssetBundleRequest { asset = Resources.Placeholder(name, type) };
            request.done = true;
            return request;
        }

        /// <summary>
        /// Always empty, where Unity gives the bundle's assets of the type.
        /// </summary>
        public Object[] LoadAll(Type type) { return new Object[0]; }

        /// <summary>
        /// The argument is ignored: objects loaded from the bundle stay, where Unity destroys them
        /// when it is true.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects) { destroyed = true; }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public static class Graphics
    {
        public static void SetRenderTarget(RenderTexture rt) { }
        /// <summary>
        /// Leaves dest as it was because nothing is drawn, unlike Unity.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
    }

    public static class GL
    {
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
    }
}
