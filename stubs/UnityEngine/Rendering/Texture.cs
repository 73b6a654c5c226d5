// Stand-in for the Unity engine's textures (UnityEngine.Texture, Texture2D, RenderTexture) and
// Sprite, written for this project from its callers in src/.
// Texture2D holds real pixels; a RenderTexture only records its size and format (nothing renders into it).
using System;
using UnityEngine.Experimental.Rendering;

namespace UnityEngine
{
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }

    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }

    public enum TextureFormat { RGBA32 = 4, ARGB32 = 5, RGBAHalf = 17, RGBAFloat = 20 }

    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7, ARGBFloat = 11 }

    public enum RenderTextureReadWrite { Default = 0, Linear = 1, sRGB = 2 }

    public class Texture : Object
    {
        [SerializeField] private FilterMode _filterMode = FilterMode.Bilinear;
        [SerializeField] private TextureWrapMode _wrapMode = TextureWrapMode.Repeat;

        public virtual int width { get; set; }
        public virtual int height { get; set; }

        public FilterMode filterMode
        {
            get => _filterMode;
            set => _filterMode = value;
        }

        public TextureWrapMode wrapMode
        {
            get => _wrapMode;
            set => _wrapMode = value;
        }
    }

    public class Texture2D : Texture
    {
        private int _width;
        private int _height;
        private Color[] _pixels;

        private Texture2D() { }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true, false) { }

        /// <summary>A texture of that size; its pixels start transparent black.</summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            // mipChain and linear are ignored, so no mip levels or colour space are kept; Unity
            // allocates mip levels when mipChain is true and treats the data as linear when linear
            // is true.
            _width = width;
            _height = height;
            format = textureFormat;
            _pixels = new Color[width * height];
        }

        public override int width
        {
            get => _width;
            set => throw new NotSupportedException("Texture2D width can't be set; use Resize.");
        }

        public override int height
        {
            get => _height;
            set => throw new NotSupportedException("Texture2D height can't be set; use Resize.");
        }

        public TextureFormat format { get; private set; }

        /// <summary>How many times Apply was called (the upload to the GPU is not done here).</summary>
        public int applyCount { get; private set; }

        public void Apply(bool updateMipmaps = true) => applyCount++;

        private int Wrap(int value, int size)
        {
            switch (wrapMode)
            {
                case TextureWrapMode.Clamp:
                    return Mathf.Clamp(value, 0, size - 1);
                case TextureWrapMode.Mirror:
                // MirrorOnce keeps mirroring here just as Mirror does, while Unity's MirrorOnce
                // mirrors once and then clamps to the edge pixels.
                case TextureWrapMode.MirrorOnce:
                {
                    int period = size * 2;
                    int m = ((value % period) + period) % period;
                    return m < size ? m : period - 1 - m;
                }
                default:
                    return ((value % size) + size) % size;
            }
        }

        public Color GetPixel(int x, int y) => _pixels[Wrap(y, _height) * _width + Wrap(x, _width)];

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= _width || y >= _height) return;
            _pixels[y * _width + x] = color;
        }

        /// <summary>Bilinear sample at normalised coordinates; as in Unity, u = i / size lands exactly on texel i.</summary>
        public Color GetPixelBilinear(float u, float v)
        {
            float x = u * _width, y = v * _height;
            int x0 = Mathf.FloorToInt(x), y0 = Mathf.FloorToInt(y);
            float fx = x - x0, fy = y - y0;
            Color bottom = Color.Lerp(GetPixel(x0, y0), GetPixel(x0 + 1, y0), fx);
            Color top = Color.Lerp(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), fx);
            return Color.Lerp(bottom, top, fy);
        }

        /// <summary>All pixels, row by row from the bottom.</summary>
        public Color[] GetPixels() => (Color[])_pixels.Clone();

        public void SetPixels(Color[] colors)
        {
            if (colors.Length != _pixels.Length)
                throw new ArgumentException("Texture2D.SetPixels: size of data to be filled was larger than the size of data available in the source array.");
            Array.Copy(colors, _pixels, colors.Length);
        }

        internal override Object CloneAsset()
        {
            var copy = new Texture2D
            {
                _width = _width,
                _height = _height,
                _pixels = (Color[])_pixels.Clone(),
                format = format,
                filterMode = filterMode,
                wrapMode = wrapMode,
                name = name + "(Clone)"
            };
            return copy;
        }
    }

    public struct RenderTextureDescriptor
    {
        public RenderTextureDescriptor(int width, int height, RenderTextureFormat colorFormat, int depthBufferBits)
        {
            this.width = width;
            this.height = height;
            this.colorFormat = colorFormat;
            this.depthBufferBits = depthBufferBits;
        }

        public int width { get; set; }
        public int height { get; set; }
        public RenderTextureFormat colorFormat { get; set; }
        public int depthBufferBits { get; set; }
    }

    public class RenderTexture : Texture
    {
        [SerializeField] private int _width;
        [SerializeField] private int _height;
        [SerializeField] private int _depth;
        [SerializeField] private RenderTextureFormat _format;
        [SerializeField] private GraphicsFormat _graphicsFormat;
        [SerializeField] private bool _useMipMap;

        private RenderTexture() { }

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            _width = width;
            _height = height;
            _depth = depth;
            _format = format;
        }

        /// <summary>
        /// readWrite is ignored here; in Unity it picks linear or sRGB conversion for the texture.
        /// </summary>
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
            : this(width, height, depth, format) { }

        public RenderTexture(int width, int height, int depth, GraphicsFormat format) : this(width, height, depth)
        {
            _graphicsFormat = format;
        }

        public override int width { get => _width; set => _width = value; }
        public override int height { get => _height; set => _height = value; }
        public bool useMipMap { get => _useMipMap; set => _useMipMap = value; }

        public RenderTextureDescriptor descriptor => new RenderTextureDescriptor(_width, _height, _format, _depth);

        /// <summary>True from GetTemporary until ReleaseTemporary.</summary>
        public bool isTemporaryInUse { get; private set; }

        /// <summary>
        /// Each call builds a new texture here, while Unity hands back a pooled one when a matching
        /// released texture is free.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
            => new RenderTexture(width, height, depthBuffer, format) { isTemporaryInUse = true, name = "TempBuffer" };

        public static RenderTexture GetTemporary(RenderTextureDescriptor desc)
            => GetTemporary(desc.width, desc.height, desc.depthBufferBits, desc.colorFormat);

        /// <summary>
        /// Only the flag is cleared and no pool keeps the texture, unlike Unity, which holds
        /// released temporaries for reuse by later GetTemporary calls.
        /// </summary>
        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp != null) temp.isTemporaryInUse = false;
        }
    }

    public sealed class Sprite : Object
    {
        private Sprite() { }

        public Texture2D texture { get; private set; }

        /// <summary>A sprite showing part of a texture (the rect and pivot are not kept).</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture };
    }
}

namespace UnityEngine.Experimental.Rendering
{
    public enum GraphicsFormat
    {
        R32G32B32A32_UInt = 53
    }
}
