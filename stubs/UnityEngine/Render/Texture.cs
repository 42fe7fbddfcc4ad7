// Stand-in for Unity's Texture, Texture2D, RenderTexture and texture enums (UnityEngine): pixel arrays, PNG/JPEG via ImageSharp 2.1.13.
using System;
using System.IO;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;

namespace UnityEngine
{
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum RenderTextureFormat { ARGB32 = 0, Default = 7 }
    public enum ScaleMode { StretchToFill = 0, ScaleAndCrop = 1, ScaleToFit = 2 }

    public partial class Texture : Object
    {
        internal int m_Width, m_Height;
        internal Color[] m_Pixels = new Color[0];
        public int width { get { return m_Width; } }
        public int height { get { return m_Height; } }

        internal void Alloc(int w, int h)
        {
            m_Width = Math.Max(0, w); m_Height = Math.Max(0, h);
            m_Pixels = new Color[m_Width * m_Height];
        }
        internal override void OnCloned() { base.OnCloned(); m_Pixels = (Color[])m_Pixels.Clone(); }
    }

    public partial class Texture2D : Texture
    {
        public TextureFormat format { get; private set; }
        public bool mipmap { get; private set; }
        internal int applyCount;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            Alloc(width, height); this.format = format; this.mipmap = mipmap;
        }

        bool In(int x, int y) { return x >= 0 && y >= 0 && x < m_Width && y < m_Height; }
        public void SetPixel(int x, int y, Color color) { if (In(x, y)) m_Pixels[y * m_Width + x] = color; }
        public Color32[] GetPixels32()
        {
            var r = new Color32[m_Pixels.Length];
            for (int i = 0; i < r.Length; i++) r[i] = m_Pixels[i];
            return r;
        }

        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            var src = RenderTexture.active;
            int sx0 = (int)source.x, sy0 = (int)source.y, w = (int)source.width, h = (int)source.height;
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    int sx = sx0 + x, sy = sy0 + y;
                    Color c = default(Color);
                    // With no active RenderTexture the pixels become default(Color), transparent
                    // black, where Unity reads the screen; a source pixel outside the active
                    // texture leaves its destination pixel unchanged.
                    if (src != null) { if (sx < 0 || sy < 0 || sx >= src.m_Width || sy >= src.m_Height) continue; c = src.m_Pixels[sy * src.m_Width + sx]; }
                    SetPixel(destX + x, destY + y, c);
                }
        }

        public void Apply() { Apply(true, false); }
        /// <summary>
        /// Only counts calls and ignores both flags, unlike Unity, which uploads the pixels to the
        /// GPU and, when asked, rebuilds mipmaps or drops the readable copy.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false) { applyCount++; }

        public bool Resize(int width, int height) { Alloc(width, height); return true; }

        Image<Rgba32> ToImage()
        {
            var img = new Image<Rgba32>(Math.Max(1, m_Width), Math.Max(1, m_Height));
            for (int y = 0; y < m_Height; y++)
                for (int x = 0; x < m_Width; x++)
                {
                    Color32 c = m_Pixels[y * m_Width + x];
                    img[x, m_Height - 1 - y] = new Rgba32(c.r, c.g, c.b, c.a);
                }
            return img;
        }
        public byte[] EncodeToPNG()
        {
            using (var img = ToImage()) using (var ms = new MemoryStream()) { img.SaveAsPng(ms); return ms.ToArray(); }
        }

        public bool LoadImage(byte[] data) { return LoadImage(data, false); }
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            if (data == null || data.Length == 0) return false;
            Image<Rgba32> img;
            try { img = Image.Load<Rgba32>(data); }
            catch (Exception) { return false; }
            using (img)
            {
                Alloc(img.Width, img.Height);
                for (int y = 0; y < m_Height; y++)
                    for (int x = 0; x < m_Width; x++)
                    {
                        Rgba32 p = img[x, m_Height - 1 - y];
                        m_Pixels[y * m_Width + x] = new Color32(p.R, p.G, p.B, p.A);
                    }
            }
            return true;
        }
    }

    public partial class RenderTexture : Texture
    {
        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        bool m_Created;
        public static RenderTexture active { get; set; }

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            Alloc(width, height); this.depth = depth; this.format = format;
        }
        internal void Fill(Color c) { m_Created = true; for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i] = c; }
    }
}
