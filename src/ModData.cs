using System;
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;

/// <summary>
/// An enhancement mod: its scenes with their materials, its tile replacements and its audio
/// replacements. Textures and meshes are carried as plain arrays and built by Setup.
/// </summary>
[Serializable]
public class ModData
{
    public enum EnhancementMode
    {
        Ortho,
        Perspective,
    }

    [Serializable]
    public class SceneInfo
    {
        public EnhancementMode enhancementMode;
        public float overclockRatio;
        public int zNeutralPos;
        public bool neutralZScale;
        public List<float> zPositions;
        public List<float> zScales;
    }

    [Serializable]
    public class MaterialData
    {
        public bool highPriority;
        public bool filtBG1;
        public bool filtBG2;
        public bool filtBG3;
        public bool filtBG4;
        public bool filtOBJ;
        public bool filtCol;
        public bool filtM7;
        public List<uint> includeTiles;
        public List<uint> excludeTiles;
        public List<List<int>> colorLists;
        public string normalMapName;
        public string textureMapName;
        public float normalMapScale;
        public float lightingVal;
        public float textureMapScale;
        public float textureIntensity;
    }

    /// <summary>
    /// A scene is detected when every palette CRC of one of its palDetectCRCValues lists is among
    /// the CRCs of the 16 CGRAM palettes; the global scene holds the materials and scene info used
    /// in every scene.
    /// </summary>
    [Serializable]
    public class SceneData
    {
        public string sceneName;
        public bool globalMaterialScene;
        public SceneInfo sceneInfo = new SceneInfo();
        public List<List<uint>> palDetectCRCValues;
        public List<MaterialData> materials;
        public List<int> wideScreenLengths;
        public float wideScreenFadeOut;
    }

    /// <summary>
    /// A replacement sample: it applies when the voice's pitch is within minPitchDet..maxPitchDet
    /// and every non-empty filter holds the voice's value.
    /// </summary>
    [Serializable]
    public class AudioReplace
    {
        public int minPitchDet;
        public int maxPitchDet;
        public float pitchAdj;
        public float volAdj;
        public float brrVol;
        public float sustainAdd;
        public int loopPoint;
        public int loopBlend;
        public bool disableEnv;
        public int sampleRate;
        public short[] audioData;
        public List<string> sceneFilters;
        public List<int> adsrFilters;
        public List<int> spcPCFilters;
        public List<int> spcSPFilters;

        /// <summary>
        /// Matches every pitch the DSP can play, at the DSP's 32 kHz rate and full volume, with
        /// no loop.
        /// </summary>
        public void InitDefault()
        {
            minPitchDet = 0;
            maxPitchDet = 0x3FFF;
            pitchAdj = 0;
            volAdj = 1;
            brrVol = 0;
            sustainAdd = 0;
            loopPoint = -1;
            loopBlend = 0;
            disableEnv = false;
            sampleRate = 32000;
            audioData = null;
            sceneFilters = new List<string>();
            adsrFilters = new List<int>();
            spcPCFilters = new List<int>();
            spcSPFilters = new List<int>();
        }
    }

    [Serializable]
    public class AudioReplaceData
    {
        public List<AudioReplace> data;
    }

    /// <summary>
    /// A hi-res UV map for one tile: each texel holds the tile coordinate it shows, in RGBA floats
    /// (width * height * 4).
    /// </summary>
    [Serializable]
    public class TileUVModData
    {
        public int width;
        public int height;
        public float[] pixels;
        [NonSerialized] public Texture2D uvModTexture;

        public void Setup()
        {
            Color[] cols = new Color[width * height];
            for (int i = 0; i < cols.Length; i++)
            {
                cols[i] = new Color(pixels[i * 4], pixels[i * 4 + 1], pixels[i * 4 + 2], pixels[i * 4 + 3]);
            }
            uvModTexture = new Texture2D(width, height, TextureFormat.ARGB32, false, true);
            uvModTexture.filterMode = FilterMode.Point;
            uvModTexture.wrapMode = TextureWrapMode.Clamp;
            uvModTexture.SetPixels(cols);
            uvModTexture.Apply();
        }
    }

    /// <summary>
    /// A mesh for one Mode 7 tile: vertices and normals as xyz triples, uv as xy pairs.
    /// </summary>
    [Serializable]
    public class Tile3DModData
    {
        public float[] vertices;
        public float[] normals;
        public float[] uv;
        public int[] triangles;
        [NonSerialized] public Mesh meshData;

        public void Setup()
        {
            Vector3[] verts = new Vector3[vertices.Length / 3];
            Vector3[] norms = new Vector3[normals.Length / 3];
            Vector2[] uvs = new Vector2[uv.Length / 2];
            for (int i = 0; i < verts.Length; i++)
            {
                verts[i] = new Vector3(vertices[i * 3], vertices[i * 3 + 1], vertices[i * 3 + 2]);
            }
            for (int i = 0; i < norms.Length; i++)
            {
                norms[i] = new Vector3(normals[i * 3], normals[i * 3 + 1], normals[i * 3 + 2]);
            }
            for (int i = 0; i < uvs.Length; i++)
            {
                uvs[i] = new Vector2(uv[i * 2], uv[i * 2 + 1]);
            }
            meshData = new Mesh();
            meshData.vertices = verts;
            meshData.triangles = triangles;
            meshData.uv = uvs;
            meshData.normals = norms;
            meshData.RecalculateTangents();
        }
    }

    public List<SceneData> sceneData = new List<SceneData>();
    public Dictionary<uint2, AudioReplaceData> audioReplaceData = new Dictionary<uint2, AudioReplaceData>();
    public Dictionary<uint, TileUVModData> tileUVModData = new Dictionary<uint, TileUVModData>();
    public Dictionary<uint, Tile3DModData> tile3DModData = new Dictionary<uint, Tile3DModData>();

    /// <summary>
    /// Builds the textures and meshes that the mod carries as arrays; run once after loading.
    /// </summary>
    public void Setup()
    {
        if (tileUVModData != null)
        {
            foreach (var tileUV in tileUVModData.Values)
            {
                tileUV.Setup();
            }
        }
        if (tile3DModData != null)
        {
            foreach (var tile3D in tile3DModData.Values)
            {
                tile3D.Setup();
            }
        }
    }

    public SceneData GetGlobalScene()
    {
        if (sceneData == null)
        {
            return null;
        }
        foreach (var scene in sceneData)
        {
            if (scene.globalMaterialScene)
            {
                return scene;
            }
        }
        return null;
    }
}
