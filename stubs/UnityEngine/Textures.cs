// Stand-in for Unity: textures as RGBA pixels in memory, row 0 at the bottom.
using StbImageSharp;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGBA32 = 4
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0
    }

    public enum FilterMode
    {
        Point,
        Bilinear
    }

    public enum TextureWrapMode
    {
        Clamp = 1
    }

    public class Texture : Object
    {
        internal Color32[] pixels;

        internal Texture(int width, int height)
        {
            Resize(width, height);
        }

        public int width { get; private set; }
        public int height { get; private set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }

        internal void Resize(int newWidth, int newHeight)
        {
            width = newWidth;
            height = newHeight;
            pixels = new Color32[newWidth * newHeight];
        }
    }

    public class Texture2D : Texture
    {
        /// <summary>
        /// The format and mip chain arguments are ignored: every texture here holds plain Color32
        /// pixels, whereas Unity allocates the requested format and mipmaps.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : base(width, height)
        {
        }

        public Color32[] GetPixels32() => (Color32[])pixels.Clone();

        public void SetPixels32(Color32[] colors)
        {
            System.Array.Copy(colors, pixels, pixels.Length);
        }

        public void SetPixels32(int x, int y, int blockWidth, int blockHeight, Color32[] colors, int miplevel)
        {
            for (int row = 0; row < blockHeight; row++)
            {
                System.Array.Copy(colors, row * blockWidth, pixels, (y + row) * width + x, blockWidth);
            }
        }

        public void SetPixels(Color[] colors)
        {
            for (int i = 0; i < pixels.Length; i++)
            {
                pixels[i] = colors[i];
            }
        }

        // The pixels live in memory here: there is nothing to upload.
        public void Apply(bool updateMipmaps)
        {
        }

        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture active = RenderTexture.active;
            for (int row = 0; row < (int)source.height; row++)
            {
                System.Array.Copy(active.pixels, ((int)source.y + row) * active.width + (int)source.x, pixels, (destY + row) * width + destX, (int)source.width);
            }
        }

        /// <summary>
        /// markNonReadable is ignored, so the pixels stay readable, unlike Unity, which frees the
        /// CPU copy when it is true.
        /// </summary>
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            ImageResult image;
            try
            {
                image = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha);
            }
            catch (System.Exception)
            {
                return false;
            }

            Resize(image.Width, image.Height);
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int source = ((height - 1 - y) * width + x) * 4;
                    pixels[y * width + x] = new Color32(image.Data[source], image.Data[source + 1], image.Data[source + 2], image.Data[source + 3]);
                }
            }

            return true;
        }
    }

    public class RenderTexture : Texture
    {
        private RenderTexture(int width, int height) : base(width, height)
        {
        }

        public static RenderTexture active { get; set; }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
        {
            return new RenderTexture(width, height);
        }

        /// <summary>
        /// Empty in this stub, unlike Unity, which returns the texture to its pool; GetTemporary
        /// always allocates a new texture, ignoring depth and format.
        /// </summary>
        public static void ReleaseTemporary(RenderTexture temp)
        {
        }
    }

    public static class Graphics
    {
        // Scales the source to the target's size, taking the nearest pixel.
        public static void Blit(Texture source, RenderTexture dest)
        {
            for (int y = 0; y < dest.height; y++)
            {
                for (int x = 0; x < dest.width; x++)
                {
                    int sourceX = (int)((x + 0.5f) * source.width / dest.width);
                    int sourceY = (int)((y + 0.5f) * source.height / dest.height);
                    dest.pixels[y * dest.width + x] = source.pixels[sourceY * source.width + sourceX];
                }
            }
        }
    }
}
