// Stand-in for the Unity engine's textures (Texture, Texture2D with a real pixel array, RenderTexture): nothing is drawn.
using System;

namespace UnityEngine
{
    public enum RenderTextureFormat { ARGB32 = 0, ARGB1555 = 6 }
    public enum TextureWrapMode { Clamp = 1 }

    public class Texture : Object
    {
        public Texture() { }
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    public class Texture2D : Texture
    {
        Color[] pixels;
        int w, h;
        static Texture2D white;

        // A blank placeholder texture (art is not shipped here).
        public Texture2D() : this(1, 1) { }
        public Texture2D(int width, int height)
        {
            if (width < 0 || height < 0) throw new ArgumentException("Texture dimensions must be positive");
            w = width; h = height;
            pixels = new Color[w * h];
            var fill = new Color(205f / 255f, 205f / 255f, 205f / 255f, 205f / 255f); // a fresh engine texture's contents
            for (int i = 0; i < pixels.Length; i++) pixels[i] = fill;
        }

        public override int width { get => w; set { } }
        public override int height { get => h; set { } }

        public static Texture2D whiteTexture
        {
            get
            {
                if (white == null) { white = new Texture2D(4, 4) { name = "UnityWhite" }; for (int i = 0; i < white.pixels.Length; i++) white.pixels[i] = Color.white; }
                return white;
            }
        }

        // Coordinates outside the texture wrap around (Repeat) or stick to the edge (Clamp).
        int Index(int x, int y)
        {
            if (wrapMode == TextureWrapMode.Clamp) { x = Math.Clamp(x, 0, w - 1); y = Math.Clamp(y, 0, h - 1); }
            else { x = ((x % w) + w) % w; y = ((y % h) + h) % h; }
            return y * w + x;
        }
        public Color GetPixel(int x, int y) => w == 0 || h == 0 ? Color.clear : pixels[Index(x, y)];
        public void SetPixel(int x, int y, Color c) { if (w > 0 && h > 0) pixels[Index(x, y)] = c; }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture() { }
        /// <summary>
        /// The depth and format arguments are dropped, while Unity's RenderTexture keeps them in
        /// its depth and format properties.
        /// </summary>
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { this.width = width; this.height = height; }
        public int antiAliasing { get; set; } = 1;
        /// <summary>
        /// Allocates nothing and always reports success, whereas Unity's Create makes the texture's
        /// hardware resource and can fail.
        /// </summary>
        public bool Create() { return true; }
        public void Release() { }
    }
}
