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
        Bilinear = 1,
        Trilinear = 2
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

        internal static Color32 ToColor32(Color c)
        {
            return new Color32((byte)Math.Round(Math.Clamp(c.r, 0f, 1f) * 255f), (byte)Math.Round(Math.Clamp(c.g, 0f, 1f) * 255f),
                (byte)Math.Round(Math.Clamp(c.b, 0f, 1f) * 255f), (byte)Math.Round(Math.Clamp(c.a, 0f, 1f) * 255f));
        }

        internal static Color ToColor(Color32 c)
        {
            return new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
        }
    }

    public class Texture2D : Texture
    {
        public TextureFormat format { get; private set; }

        // pixels is the copy that SetPixels and ReadPixels write; Apply uploads it to uploaded, which draws read.
        Color32[] pixels;
        Color32[] uploaded;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            this.width = width;
            this.height = height;
            format = textureFormat;
            pixels = new Color32[width * height];
            uploaded = new Color32[width * height];
        }

        public void SetPixels(Color[] colors)
        {
            for (int i = 0; i < pixels.Length; i++)
            {
                pixels[i] = ToColor32(colors[i]);
            }
        }

        public Color[] GetPixels()
        {
            Color[] colors = new Color[pixels.Length];
            for (int i = 0; i < pixels.Length; i++)
            {
                colors[i] = ToColor(pixels[i]);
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
                png = Png.Open(data);
            }
            catch (Exception)
            {
                return false;
            }
            width = png.Width;
            height = png.Height;
            format = TextureFormat.RGBA32;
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

        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }

        Color32[] pixels;

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default)
        {
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
            this.format = format;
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
            Shader shader = new Shader();
            shader.name = name;
            return shader;
        }
    }

    public class Material : Object
    {
        public Shader shader { get; set; }

        // The order the material draws in; 2000 is the engine's queue for opaque geometry.
        public int renderQueue { get; set; } = 2000;

        Dictionary<string, float> floats = new Dictionary<string, float>();
        Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();
        Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            shader = source.shader;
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
        public Vector4[] tangents { get; set; } = new Vector4[0];

        public void RecalculateTangents()
        {
            int n = vertices.Length;
            Vector3[] tan1 = new Vector3[n];
            Vector3[] tan2 = new Vector3[n];
            for (int t = 0; t + 2 < triangles.Length; t += 3)
            {
                int i1 = triangles[t];
                int i2 = triangles[t + 1];
                int i3 = triangles[t + 2];
                Vector3 v1 = vertices[i1];
                Vector3 v2 = vertices[i2];
                Vector3 v3 = vertices[i3];
                Vector2 w1 = uv[i1];
                Vector2 w2 = uv[i2];
                Vector2 w3 = uv[i3];
                float x1 = v2.x - v1.x, x2 = v3.x - v1.x;
                float y1 = v2.y - v1.y, y2 = v3.y - v1.y;
                float z1 = v2.z - v1.z, z2 = v3.z - v1.z;
                float s1 = w2.x - w1.x, s2 = w3.x - w1.x;
                float t1 = w2.y - w1.y, t2 = w3.y - w1.y;
                float div = s1 * t2 - s2 * t1;
                float r = div == 0f ? 0f : 1f / div;
                Vector3 sdir = new Vector3((t2 * x1 - t1 * x2) * r, (t2 * y1 - t1 * y2) * r, (t2 * z1 - t1 * z2) * r);
                Vector3 tdir = new Vector3((s1 * x2 - s2 * x1) * r, (s1 * y2 - s2 * y1) * r, (s1 * z2 - s2 * z1) * r);
                foreach (int i in new[] { i1, i2, i3 })
                {
                    tan1[i] = new Vector3(tan1[i].x + sdir.x, tan1[i].y + sdir.y, tan1[i].z + sdir.z);
                    tan2[i] = new Vector3(tan2[i].x + tdir.x, tan2[i].y + tdir.y, tan2[i].z + tdir.z);
                }
            }
            Vector4[] result = new Vector4[n];
            for (int i = 0; i < n; i++)
            {
                Vector3 nm = i < normals.Length ? normals[i] : new Vector3(0, 0, 0);
                Vector3 t = tan1[i];
                // Gram-Schmidt: remove the normal's part of the tangent, then normalise.
                float d = nm.x * t.x + nm.y * t.y + nm.z * t.z;
                float tx = t.x - nm.x * d, ty = t.y - nm.y * d, tz = t.z - nm.z * d;
                float len = (float)Math.Sqrt(tx * tx + ty * ty + tz * tz);
                if (len > 0f)
                {
                    tx /= len; ty /= len; tz /= len;
                }
                // Handedness: the sign of (n x t) . tan2.
                float cx = nm.y * t.z - nm.z * t.y, cy = nm.z * t.x - nm.x * t.z, cz = nm.x * t.y - nm.y * t.x;
                float w = (cx * tan2[i].x + cy * tan2[i].y + cz * tan2[i].z) < 0f ? -1f : 1f;
                result[i] = new Vector4(tx, ty, tz, w);
            }
            tangents = result;
        }
    }

    public class MeshFilter : Component
    {
    }

    public class Renderer : Component
    {
        public Material sharedMaterial { get; set; }

        public Material material
        {
            get { return sharedMaterial; }
            set { sharedMaterial = value; }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class Camera : Behaviour
    {
        public RenderTexture targetTexture { get; set; }

        float aspectSet;
        bool hasAspectSet;

        public float aspect
        {
            get
            {
                if (hasAspectSet)
                {
                    return aspectSet;
                }
                if (targetTexture != null)
                {
                    return (float)targetTexture.width / targetTexture.height;
                }
                return (float)Screen.width / Screen.height;
            }
            set
            {
                aspectSet = value;
                hasAspectSet = true;
            }
        }

        public void ResetAspect()
        {
            hasAspectSet = false;
        }

        // Draws nothing: the picture is what the target holds. The image effects beside the camera (OnRenderImage) run in
        // order, each one's destination being the next one's source, the last one writing the target.
        public void Render()
        {
            RenderTexture target = targetTexture;
            int w = target != null ? target.width : Screen.width;
            int h = target != null ? target.height : Screen.height;
            List<(MonoBehaviour, MethodInfo)> effects = new List<(MonoBehaviour, MethodInfo)>();
            foreach (MonoBehaviour b in GetComponents<MonoBehaviour>())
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
            if (clearColor && target != null)
            {
                Array.Fill(target.GetDrawPixels(), Texture.ToColor32(backgroundColor));
            }
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            Sprite sprite = new Sprite();
            sprite.texture = texture;
            sprite.rect = rect;
            sprite.pivot = pivot;
            return sprite;
        }
    }

    public enum RenderMode
    {
        ScreenSpaceOverlay = 0,
        ScreenSpaceCamera = 1,
        WorldSpace = 2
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
