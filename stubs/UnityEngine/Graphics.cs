// Part of the stand-in for the Unity engine: textures, materials, meshes, cameras and blits; they hold their data and draw nothing.
using System;
using System.Collections.Generic;
using System.Reflection;
using BigGustave;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGBA32 = 4,
        ARGB32 = 5
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        Default = 7
    }

    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1
    }

    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;

        // The pixels a draw reads (the engine's copy on the graphics card), bottom row first.
        internal virtual Color32[] GetDrawPixels()
        {
            return null;
        }
    }

    public class Texture2D : Texture
    {
        // pixels is the copy that SetPixels and ReadPixels write; Apply uploads it to uploaded, which draws read.
        Color32[] pixels;
        Color32[] uploaded;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false)
        {
        }

        /// <summary>
        /// The format, mip chain and linear arguments are ignored in this stub. Unity keeps the
        /// format and allocates mip levels when mipChain is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            this.width = width;
            this.height = height;
            pixels = new Color32[width * height];
            uploaded = new Color32[width * height];
        }

        public void SetPixels(Color[] colors)
        {
            for (int i = 0; i < pixels.Length; i++)
            {
                pixels[i] = colors[i];
            }
        }

        public Color[] GetPixels()
        {
            Color[] colors = new Color[pixels.Length];
            for (int i = 0; i < pixels.Length; i++)
            {
                colors[i] = pixels[i];
            }
            return colors;
        }

        public void SetPixels32(Color32[] colors)
        {
            Array.Copy(colors, pixels, pixels.Length);
        }

        public Color32[] GetPixels32()
        {
            return (Color32[])pixels.Clone();
        }

        /// <summary>
        /// This stub only copies the pixels to the array that draws read. Unity's Apply also
        /// regenerates the mip levels by default.
        /// </summary>
        public void Apply()
        {
            Array.Copy(pixels, uploaded, pixels.Length);
        }

        internal override Color32[] GetDrawPixels()
        {
            return uploaded;
        }

        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture src = RenderTexture.active;
            // With no active render texture, this stub reads nothing. Unity reads from the screen
            // in that case.
            if (src == null)
            {
                return;
            }
            Color32[] srcPixels = src.GetDrawPixels();
            int sx = (int)source.x;
            int sy = (int)source.y;
            int w = (int)source.width;
            int h = (int)source.height;
            for (int y = 0; y < h; y++)
            {
                int fromY = sy + y;
                int toY = destY + y;
                if (fromY < 0 || fromY >= src.height || toY < 0 || toY >= height)
                {
                    continue;
                }
                for (int x = 0; x < w; x++)
                {
                    int fromX = sx + x;
                    int toX = destX + x;
                    if (fromX < 0 || fromX >= src.width || toX < 0 || toX >= width)
                    {
                        continue;
                    }
                    pixels[toX + toY * width] = srcPixels[fromX + fromY * src.width];
                }
            }
        }

        public bool LoadImage(byte[] data)
        {
            Png png;
            try
            {
                // Only PNG data loads in this stub. Unity's LoadImage also accepts JPG.
                png = Png.Open(data);
            }
            catch (Exception)
            {
                return false;
            }
            width = png.Width;
            height = png.Height;
            pixels = new Color32[width * height];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    Pixel p = png.GetPixel(x, height - 1 - y);
                    pixels[x + y * width] = new Color32(p.R, p.G, p.B, p.A);
                }
            }
            uploaded = new Color32[width * height];
            Apply();
            return true;
        }

        public byte[] EncodeToPNG()
        {
            PngBuilder builder = PngBuilder.Create(width, height, true);
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    Color32 c = pixels[x + y * width];
                    builder.SetPixel(new Pixel(c.r, c.g, c.b, c.a, false), x, height - 1 - y);
                }
            }
            return builder.Save();
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        Color32[] pixels;

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default)
        {
        }

        /// <summary>
        /// The depth and format arguments are ignored in this stub.
        /// </summary>
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
        }

        public bool Create()
        {
            if (pixels == null || pixels.Length != width * height)
            {
                pixels = new Color32[width * height];
            }
            return true;
        }

        public void Release()
        {
            pixels = null;
        }

        internal override Color32[] GetDrawPixels()
        {
            Create();
            return pixels;
        }
    }

    public class Shader : Object
    {
        public static Shader Find(string name)
        {
            // This stub always returns a new shader. Unity returns null when no shader has that
            // name.
            Shader shader = new Shader();
            shader.name = name;
            return shader;
        }
    }

    // The shader is not run: a material only holds its values.
    public class Material : Object
    {
        // The order the material draws in; 2000 is the engine's queue for opaque geometry.
        public int renderQueue { get; set; } = 2000;

        Dictionary<string, float> floats = new Dictionary<string, float>();
        Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();
        Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

        /// <summary>
        /// The shader is ignored in this stub. Unity takes the material's properties and their
        /// default values from it.
        /// </summary>
        public Material(Shader shader)
        {
        }

        public Material(Material source)
        {
            name = source.name;
            renderQueue = source.renderQueue;
            floats = new Dictionary<string, float>(source.floats);
            vectors = new Dictionary<string, Vector4>(source.vectors);
            textures = new Dictionary<string, Texture>(source.textures);
        }

        public Texture mainTexture
        {
            get { return GetTexture("_MainTex"); }
            set { SetTexture("_MainTex", value); }
        }

        public void SetFloat(string name, float value)
        {
            floats[name] = value;
        }

        public float GetFloat(string name)
        {
            floats.TryGetValue(name, out float value);
            return value;
        }

        public void SetVector(string name, Vector4 value)
        {
            vectors[name] = value;
        }

        public Vector4 GetVector(string name)
        {
            vectors.TryGetValue(name, out Vector4 value);
            return value;
        }

        public void SetTexture(string name, Texture value)
        {
            textures[name] = value;
        }

        public Texture GetTexture(string name)
        {
            textures.TryGetValue(name, out Texture value);
            return value;
        }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public int[] triangles { get; set; } = new int[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Vector3[] normals { get; set; } = new Vector3[0];

        // Tangents are for shaders, which do not run here.
        public void RecalculateTangents()
        {
        }
    }

    public class MeshFilter : Component
    {
    }

    public class Renderer : Component
    {
        /// <summary>
        /// Here material and sharedMaterial are the same object. In Unity, reading material gives
        /// the renderer its own copy of the shared material.
        /// </summary>
        public Material material { get; set; }
        public Material sharedMaterial { get { return material; } set { material = value; } }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class Camera : Behaviour
    {
        public RenderTexture targetTexture { get; set; }

        // Nothing reads the aspect here: there is nothing to reset.
        public void ResetAspect()
        {
        }

        // Draws nothing: the picture is what the target holds. The image effects beside the camera (OnRenderImage) run in
        // order, each one's destination being the next one's source, the last one writing the target.
        public void Render()
        {
            RenderTexture target = targetTexture;
            int w = target != null ? target.width : Screen.width;
            int h = target != null ? target.height : Screen.height;
            List<(MonoBehaviour, MethodInfo)> effects = new List<(MonoBehaviour, MethodInfo)>();
            foreach (MonoBehaviour b in gameObject.GetComponents<MonoBehaviour>())
            {
                MethodInfo m = b.GetType().GetMethod("OnRenderImage", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                    null, new[] { typeof(RenderTexture), typeof(RenderTexture) }, null);
                if (m != null && b.enabled)
                {
                    effects.Add((b, m));
                }
            }
            if (effects.Count == 0)
            {
                return;
            }
            RenderTexture source = new RenderTexture(w, h, 24);
            if (target != null)
            {
                Graphics.Blit(target, source);
            }
            for (int i = 0; i < effects.Count; i++)
            {
                RenderTexture dest = i == effects.Count - 1 ? target : new RenderTexture(w, h, 0);
                try
                {
                    effects[i].Item2.Invoke(effects[i].Item1, new object[] { source, dest });
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogError(e.InnerException.ToString());
                }
                source = dest;
            }
        }
    }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest)
        {
            // A null destination does nothing in this stub. Unity draws to the screen in that
            // case.
            if (source == null || dest == null)
            {
                return;
            }
            Color32[] from = source.GetDrawPixels();
            if (from == null)
            {
                return;
            }
            Color32[] to = dest.GetDrawPixels();
            // A blit stretches the source over the whole destination.
            for (int y = 0; y < dest.height; y++)
            {
                int sy = y * source.height / dest.height;
                for (int x = 0; x < dest.width; x++)
                {
                    int sx = x * source.width / dest.width;
                    to[x + y * dest.width] = from[sx + sy * source.width];
                }
            }
        }

        // The material's shader is not run: the source is copied as it is.
        public static void Blit(Texture source, RenderTexture dest, Material mat)
        {
            Blit(source, dest);
        }
    }

    public static class GL
    {
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
        {
            RenderTexture target = RenderTexture.active;
            // This stub ignores clearDepth, and it clears nothing when there is no active render
            // texture. Unity clears the screen in that case.
            if (clearColor && target != null)
            {
                Array.Fill(target.GetDrawPixels(), (Color32)backgroundColor);
            }
        }
    }

    // Nothing reads a sprite's picture here: it is only handed around.
    public class Sprite : Object
    {
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite();
        }
    }

    public enum RenderMode
    {
        ScreenSpaceOverlay = 0
    }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
    }
}

namespace UnityEngine.Rendering
{
    // The project names this namespace (using UnityEngine.Rendering) and uses none of its types.
    static class RenderingNamespace
    {
    }
}
