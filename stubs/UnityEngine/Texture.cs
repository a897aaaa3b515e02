// Stand-in for the Unity engine (UnityEngine.dll): textures that hold real RGBA pixels (PNG through the
// BigGustave package), sprites, renderers and meshes, as the mod and its start call them. Nothing is drawn.
using System;
using System.Linq;
using BigGustave;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 = 4, ARGB32 = 5, DXT1 = 10, DXT5 = 12 }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum RenderTextureFormat { ARGB32 }
    public enum RenderTextureReadWrite { Default, Linear, sRGB }
    public enum SpriteMeshType { FullRect, Tight }

    public class Texture : Object
    {
        /// <summary>Row after row from the bottom, as the engine stores them.</summary>
        internal Color32[] pixels = new Color32[0];
        public int width { get; private set; }
        public int height { get; private set; }
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

        internal void Resize(int w, int h)
        {
            width = w;
            height = h;
            pixels = new Color32[w * h];
        }
    }

    public class Texture2D : Texture
    {
        readonly bool mipChain;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            Resize(width, height);
            format = textureFormat;
            this.mipChain = mipChain;
        }

        public TextureFormat format { get; private set; }

        public int mipmapCount
        {
            get
            {
                int n = 1;
                if (mipChain) for (int s = Math.Max(width, height); s > 1; s >>= 1) n++;
                return n;
            }
        }

        public void SetPixel(int x, int y, Color color) { pixels[y * width + x] = color; }
        public Color32[] GetPixels32() { return (Color32[])pixels.Clone(); }
        public void SetPixels32(Color32[] colors) { Array.Copy(colors, pixels, pixels.Length); }
        /// <summary>
        /// This does nothing here because SetPixel and the other writers change the pixels that
        /// every read uses, whereas Unity needs Apply to upload the changes to the GPU.
        /// </summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }

        /// <summary>DXT1 for opaque pixels, DXT5 when some are transparent; the stand-in keeps the pixels.</summary>
        public void Compress(bool highQuality) { format = pixels.Any(p => p.a < 255) ? TextureFormat.DXT5 : TextureFormat.DXT1; }

        public void ReadPixels(Rect source, int destX, int destY)
        {
            var src = RenderTexture.active;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                    pixels[(destY + y) * width + destX + x] = src.pixels[((int)source.y + y) * src.width + (int)source.x + x];
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { Resize(width, height); }
        public static RenderTexture active { get; set; }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            return new RenderTexture(width, height, depthBuffer);
        }

        public static void ReleaseTemporary(RenderTexture temp) { Destroy(temp); }
    }

    public static class Graphics
    {
        /// <summary>Same size and, between 2D textures, same format, or the engine errs.</summary>
        public static void CopyTexture(Texture src, Texture dst)
        {
            var a = src as Texture2D;
            var b = dst as Texture2D;
            if (src.width != dst.width || src.height != dst.height || (a != null && b != null && a.format != b.format))
                throw new ArgumentException("Graphics.CopyTexture called with mismatching sizes or formats");
            Array.Copy(src.pixels, dst.pixels, src.pixels.Length);
        }

        /// <summary>Copies the source into the destination, scaled to its size.</summary>
        public static void Blit(Texture source, RenderTexture dest)
        {
            for (int y = 0; y < dest.height; y++)
                for (int x = 0; x < dest.width; x++)
                    dest.pixels[y * dest.width + x] = source.pixels[y * source.height / dest.height * source.width + x * source.width / dest.width];
        }
    }

    public static class ImageConversion
    {
        /// <summary>Replaces the size and pixels with the PNG's; the format and mip setting stay as made.</summary>
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            Png png;
            try { png = Png.Open(data); }
            catch (Exception) { return false; }
            tex.Resize(png.Width, png.Height);
            for (int y = 0; y < png.Height; y++)
                for (int x = 0; x < png.Width; x++)
                {
                    var p = png.GetPixel(x, png.Height - 1 - y);
                    tex.pixels[y * png.Width + x] = new Color32(p.R, p.G, p.B, p.A);
                }
            return true;
        }

        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            // BigGustave 1.0.6 takes each pixel's four bytes here in the order r, g, b, a, whatever its name says.
            var rgba = new byte[tex.pixels.Length * 4];
            for (int y = 0; y < tex.height; y++)
                for (int x = 0; x < tex.width; x++)
                {
                    var c = tex.pixels[(tex.height - 1 - y) * tex.width + x];
                    int i = (y * tex.width + x) * 4;
                    rgba[i] = c.r; rgba[i + 1] = c.g; rgba[i + 2] = c.b; rgba[i + 3] = c.a;
                }
            return PngBuilder.FromBgra32Pixels(rgba, tex.width, tex.height, true).Save();
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        /// <summary>In pixels from the rect's bottom-left corner.</summary>
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        /// <summary>The pivot is given normalised (0..1 of the rect).</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f, uint extrude = 0, SpriteMeshType meshType = SpriteMeshType.Tight)
        {
            return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit };
        }
    }

    public class Material : Object { }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;

        /// <summary>The sprite's rect in world units, placed by its pivot and the transform.</summary>
        public Bounds bounds
        {
            get
            {
                if (sprite == null) return new Bounds(transform.position, Vector3.zero);
                Vector3 s = transform.lossyScale;
                float k = 1f / sprite.pixelsPerUnit;
                var size = new Vector3(sprite.rect.width * k * s.x, sprite.rect.height * k * s.y, 0f);
                var min = transform.position - new Vector3(sprite.pivot.x * k * s.x, sprite.pivot.y * k * s.y, 0f);
                return new Bounds(min + size * 0.5f, size);
            }
        }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        /// <summary>
        /// No index is checked against the vertex count, whereas Unity rejects triangles that point
        /// past the vertices and reports an error.
        /// </summary>
        public int[] triangles { get; set; } = new int[0];
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }
}
