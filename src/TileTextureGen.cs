/*
 * Decodes planar tile graphics from SNES PPU memory into atlas textures that hold palette indices,
 * builds palette textures from CGRAM, and hands out per-tile materials with optional mod
 * overrides. Init must run first to allocate the atlases, the Mode 7 materials and the name
 * lookups. Each frame, StartFrame resets the atlas upload flags and reloads settings and mod data.
 * The Get2bpp/4bpp/8bpp calls then decode only tiles the PPU has flagged dirty and mark their
 * atlas, and GenerateTextures uploads every marked atlas. Each tile's CRC selects its mod data:
 * hi-res replacement textures, 3D meshes and material settings found by GetModMaterial.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class TileTextureGen
{
    private PPURenderer ppurender;
    private Crc32 crc32;
    private EmuUIInterface uiinterface;
    private SNESPPU snesPPU;
    private Mesh defaultQuadMesh;

    /// <summary>
    /// Palette textures keyed by the CRC of the CGRAM they were built from; entries stay cached
    /// until ClearCache destroys them.
    /// </summary>
    private Dictionary<uint, Texture2D> paletteTextures = new Dictionary<uint, Texture2D>();
    /// <summary>
    /// CPU buffers for the 16 2bpp atlases, 64x64 texels each. Every texel packs four palette
    /// indices in its RGBA bytes, so an 8-pixel tile row takes two texels and an atlas holds 32 x 8
    /// = 256 tiles, covering 0x1000 bytes of 16-byte tiles.
    /// </summary>
    private List<Color32[]> colors2bit = new List<Color32[]>(16);
    private List<Texture2D> textures2bit = new List<Texture2D>(16);
    /// <summary>
    /// One slot per 2bpp tile (4096 tiles over 64 KB), holding either a mod replacement texture or
    /// normalResTexture.
    /// </summary>
    private List<Texture2D> textures2bitHires = new List<Texture2D>(4096);//4096
    /// <summary>
    /// 4bpp tiles are 32 bytes, so each of the 8 atlases covers 0x2000 bytes and together they span
    /// 64 KB.
    /// </summary>
    private List<Color32[]> colors4bit = new List<Color32[]>(8);
    private List<Texture2D> textures4bit = new List<Texture2D>(8);
    private List<Texture2D> textures4bitHires = new List<Texture2D>(2048);//2048
    /// <summary>
    /// 8bpp tiles are 64 bytes, so each of the 4 atlases covers 0x4000 bytes.
    /// </summary>
    private List<Color32[]> colors8bit = new List<Color32[]>(4);
    private List<Texture2D> textures8bit = new List<Texture2D>(4);
    private List<Texture2D> textures8bitHires = new List<Texture2D>(1024);//1024
    /// <summary>
    /// Per-atlas upload flags. A Get*Texture call sets the flag whenever it is asked for any tile
    /// of that atlas; StartFrame clears the flags and GenerateTextures reads them.
    /// </summary>
    private bool[] texture2bitDirty = new bool[16];
    private bool[] texture4bitDirty = new bool[8];
    private bool[] texture8bitDirty = new bool[4];
    private Color32[] mode7colors;
    private Texture2D mode7texture;
    private bool mode7Dirty;
    /// <summary>
    /// Key is (priority + 100 * background number, atlas texture, tile CRC), so tiles sharing one
    /// atlas still get separate materials.
    /// </summary>
    private Dictionary<ValueTuple<int, Texture, uint>, TileMaterial> tileMaterials;
    /// <summary>
    /// Render queue per priority. GetTileMaterial indexes this directly, so pri must be 0 to 12.
    /// </summary>
    private int[] renPriorities = new[] { 2005, 2010, 2020, 2220, 2230, 2240, 2440, 2450, 2460, 2660, 2670, 2680, 2880 };
    private Texture2D palText;
    private Texture2D normalResTexture;
    private Material tileMaterial;
    private Dictionary<string, Texture> normalMapRef = new Dictionary<string, Texture>();
    private Dictionary<string, Texture> textureMapRef = new Dictionary<string, Texture>();

    public class TileMaterial
    {
        public Material material;
        /// <summary>
        /// Set by ClearCache and UpdateModSceneData; GetTileMaterial re-applies mod settings on the
        /// next lookup and then clears it.
        /// </summary>
        public bool refresh;
    }

    /// <summary>
    /// True when every decoded index of a tile is zero. The Get*Texture methods then return a null
    /// atlas for that tile.
    /// </summary>
    private bool[] texture2bitClear = new bool[4096];
    private bool[] texture4bitClear = new bool[2048];
    private bool[] texture8bitClear = new bool[1024];

    /// <summary>
    /// CRC of each tile's raw bytes from its last decode; used as the key into mod data and into
    /// tileMaterials.
    /// </summary>
    private uint[] texture2bitCRC = new uint[4096];
    private uint[] texture4bitCRC = new uint[2048];
    private uint[] texture8bitCRC = new uint[1024];

    /// <summary>
    /// Mode 7 state for its 256 tiles: all-zero flag, changed-this-call flag, replacement mesh,
    /// last CRC and a separate material per tile.
    /// </summary>
    private bool[] mode7Clear = new bool[256];
    private bool[] mode7Changed = new bool[256];
    private Mesh[] mode7meshes = new Mesh[256];
    private uint[] mode7crc = new uint[256];
    private Material[] mode7Material = new Material[256];
    private Color[] tile0cols = new Color[64];
    private Color[] tileNormalRes = new Color[64];
    /// <summary>
    /// Holds 64 two-byte CGRAM colours for tile 0, stored at (y + 8x) order, while tile0cols uses
    /// (x + 8y) texture order.
    /// </summary>
    private byte[] tile0Bytes = new byte[128];
    private byte[] tile0Indices = new byte[64];
    private Texture2D mode7Tile0;
    private Texture2D mode7Tile0extbg;
    private uint lastTile0Crc;
    /// <summary>
    /// Scratch buffers sized to one tile at each depth; crcbuf8bpp is also reused for Mode 7 tiles,
    /// which are 64 bytes of indices.
    /// </summary>
    private byte[] crcbuf2bpp = new byte[16];
    private byte[] crcbuf4bpp = new byte[32];
    private byte[] crcbuf8bpp = new byte[64];
    private Texture2D directColorPalette;

    private ModData curModData;
    private ModData.SceneData modScene;
    private ModData.SceneData globalScene;
    /// <summary>
    /// Makes the next ProcessMode7Textures re-apply mod materials to all 256 Mode 7 tiles, not just
    /// re-decoded ones.
    /// </summary>
    private bool mode7ModSceneChanged;
    private MainMenuManager.GameSpecificSettings _gameSettings;

    /// <summary>
    /// Must run before any other method. Atlases are built from freshly allocated Color32 arrays,
    /// so every tile starts as index 0 until decoded.
    /// </summary>
    public void Init(Crc32 crc, PPURenderer render, EmuUIInterface uiinterface, SNESPPU snesPPU, Material tileMat, Material mode7TileMat)
    {
        this.uiinterface = uiinterface;
        this.snesPPU = snesPPU;
        tileMaterial = tileMat;
        crc32 = crc;
        ppurender = render;

        modScene = null;

        tileMaterials = new Dictionary<ValueTuple<int, Texture, uint>, TileMaterial>();

        for (int i = 0; i < 16; i++)
        {
            colors2bit.Add(new Color32[4096]);
            textures2bit.Add(GetNewTileTexture(colors2bit[i]));
        }
        for (int i = 0; i < 8; i++)
        {

            colors4bit.Add(new Color32[4096]);
            textures4bit.Add(GetNewTileTexture(colors4bit[i]));
        }
        for (int i = 0; i < 4; i++)
        {
            colors8bit.Add(new Color32[4096]);
            textures8bit.Add(GetNewTileTexture(colors8bit[i]));
        }
        mode7colors = new Color32[4096];
        mode7texture = GetNewTileTexture(mode7colors);
        // Each Mode 7 tile gets its own copy of the material over one shared atlas, so per-tile
        // values such as _UVPal, _HiResTexture and mod settings can differ.
        for (int i = 0; i < 256; i++)
        {
            mode7Material[i] = new Material(mode7TileMat);
            mode7Material[i].mainTexture = mode7texture;
        }

        mode7Tile0 = new Texture2D(8, 8, TextureFormat.ARGB32, false, false);
        mode7Tile0.filterMode = FilterMode.Point;
        mode7Tile0.wrapMode = TextureWrapMode.Repeat;
        for (int y = 0; y < 8; y++)
        {
            for (int x = 0; x < 8; x++)
            {
                // Tile 0 starts black at alpha 102/255, the same alpha ProcessMode7Textures uses
                // for non-transparent pixels when it rebuilds this texture.
                tile0cols[(x) + (y * 8)] = new Color(0f, 0f, 0f, 102f / 255f);
            }
        }
        mode7Tile0.SetPixels(tile0cols);
        mode7Tile0.Apply();

        mode7Tile0extbg = new Texture2D(8, 8, TextureFormat.ARGB32, false, false);
        mode7Tile0extbg.filterMode = FilterMode.Point;
        mode7Tile0extbg.wrapMode = TextureWrapMode.Repeat;
        mode7Tile0extbg.SetPixels(tile0cols);
        mode7Tile0extbg.Apply();

        normalResTexture = new Texture2D(8, 8, TextureFormat.ARGB32, false, true);
        normalResTexture.filterMode = FilterMode.Point;
        normalResTexture.wrapMode = TextureWrapMode.Clamp;
        for (int y = 0; y < 8; y++)
        {
            for (int x = 0; x < 8; x++)
            {
                // Each texel stores its own centre as (u, v) in red and green. For example, texel
                // (3, 5) holds (3/8 + 1/16, 5/8 + 1/16) = (0.4375, 0.6875). The texture is created
                // linear, so these values are not gamma-converted.
                tileNormalRes[(x) + (y * 8)] = new Color(((float)x / 8f) + (1f / (8f * 2f)), ((float)y / 8f) + (1f / (8f * 2f)), 0f, 0f);
            }
        }
        normalResTexture.SetPixels(tileNormalRes);
        normalResTexture.Apply();
        // Fills every tile slot with the default texture: 64*64 = 4096 2bpp, 32*64 = 2048 4bpp and
        // 16*64 = 1024 8bpp slots, matching the tile counts of 64 KB at each depth.
        for (int i = 0; i < (64 * 64); i++)
        {
            textures2bitHires.Add(normalResTexture);
        }
        for (int i = 0; i < (32 * 64); i++)
        {
            textures4bitHires.Add(normalResTexture);
        }
        for (int i = 0; i < (16 * 64); i++)
        {
            textures8bitHires.Add(normalResTexture);
        }

        CreateDirectColorPalette();
        normalMapRef = new Dictionary<string, Texture>();
        // ApplyModMatToMaterial looks maps up by asset name. Dictionary.Add throws if two maps
        // share a name.
        foreach (Texture map in render.snesPPU.masterExecutor.uiInterface.normalMaps)
        {
            normalMapRef.Add(map.name, map);
        }
        textureMapRef = new Dictionary<string, Texture>();
        foreach (Texture map in render.snesPPU.masterExecutor.uiInterface.textureMaps)
        {
            textureMapRef.Add(map.name, map);
        }
        // Unit quad centred on the origin in the XY plane, with normals toward -Z. Normals and UVs
        // are assigned before RecalculateTangents because the tangents are derived from them.
        defaultQuadMesh = new Mesh();
        Vector3[] vertices = new Vector3[]
        {
            new Vector3(-0.5f, -0.5f, 0),
            new Vector3(0.5f, -0.5f, 0),
            new Vector3(-0.5f,  0.5f, 0),
            new Vector3(0.5f,  0.5f, 0)
        };

        int[] tris = new int[]
        {
            0, 3, 1,
            3, 0, 2
        };

        Vector2[] uv = new Vector2[]
        {
            new Vector2(0, 0),
            new Vector2(1, 0),
            new Vector2(0, 1),
            new Vector2(1, 1)
        };

        Vector3[] normals = new Vector3[]
        {
            new Vector3(0, 0, -1),
            new Vector3(0, 0, -1),
            new Vector3(0, 0, -1),
            new Vector3(0, 0, -1)
        };

        defaultQuadMesh.vertices = vertices;
        defaultQuadMesh.triangles = tris;
        defaultQuadMesh.uv = uv;
        defaultQuadMesh.normals = normals;
        defaultQuadMesh.RecalculateTangents();

    }
    public Texture2D GetMode7Tile0()
    {
        return mode7Tile0;
    }
    public Texture2D GetMode7Tile0Extbg()
    {
        return mode7Tile0extbg;
    }
    /// <summary>
    /// Builds a 256-entry palette in a 16x16 texture by splitting each index byte into 3-3-2 bits.
    /// For example, 0xC5 gives r = 5/7, g = 0 and b = 3/3 = 1. ProcessMode7Textures binds it
    /// instead of palText when directColor is set.
    /// </summary>
    private void CreateDirectColorPalette()
    {
        Color[] paletteColors = new Color[256];

        for (int i = 0; i < 256; i++)
        {
            // BGR
            float r = (i & 0x7) / 7f;             // bits 0-2
            float g = ((i >> 3) & 0x7) / 7f;      // bits 3-5
            float b = ((i >> 6) & 0x3) / 3f;      // bits 6-7

            paletteColors[i] = new Color(r, g, b, 1f);
        }

        Texture2D tex = new Texture2D(16, 16, TextureFormat.ARGB32, false, false);
        tex.filterMode = FilterMode.Point;
        tex.wrapMode = TextureWrapMode.Clamp;
        tex.SetPixels(paletteColors);
        tex.Apply();

        directColorPalette = tex;

    }
    private Material GetNewMaterial(Texture2D texture)
    {
        Material m = new Material(tileMaterial);
        m.mainTexture = texture;
        return m;
    }

    /// <summary>
    /// col must hold w*w entries, 4096 for the default 64. Point filtering and a linear (non-sRGB)
    /// texture keep each byte an exact palette index when sampled; filtering or gamma conversion
    /// would blend or shift the indices.
    /// </summary>
    private Texture2D GetNewTileTexture(Color32[] col, int w=64)
    {
        Texture2D t = new Texture2D(w, w, TextureFormat.RGBA32, false, true);
        t.filterMode = FilterMode.Point;
        t.wrapMode = TextureWrapMode.Clamp;
        t.SetPixels32(col);
        t.Apply();
        return t;
    }

    /// <summary>
    /// Forces a full rebuild: destroys cached palettes, marks every atlas for upload, resets
    /// blank-tile flags and sets every PPU dirty array so each tile is decoded again on its next
    /// request. Tile and Mode 7 materials are flagged for mod re-application. It also reloads
    /// _gameSettings, which ApplyModMatToMaterial reads.
    /// </summary>
    public void ClearCache()
    {
        Debug.Log("CLEAR CACHE");
        _gameSettings = MainMenuManager.Instance.GetGameSettings();
        foreach (Texture2D t in paletteTextures.Values)
        {
            UnityEngine.Object.Destroy(t);
        }
        paletteTextures = new Dictionary<uint, Texture2D>();
        Array.Fill(texture2bitDirty, true);
        Array.Fill(texture4bitDirty, true);
        Array.Fill(texture8bitDirty, true);
        Array.Fill(texture2bitClear, false);
        Array.Fill(texture4bitClear, false);
        Array.Fill(texture8bitClear, false);
        // Only _dirtycg2bpp is tested; the other PPU arrays are filled under the same condition.
        if ((snesPPU != null)&&(snesPPU._dirtycg2bpp!=null))
        {
            Array.Fill(snesPPU._dirtycg2bpp, (byte)0x01);
            Array.Fill(snesPPU._dirtycg4bpp, (byte)0x01);
            Array.Fill(snesPPU._dirty2bpp, (byte)0x01);
            Array.Fill(snesPPU._dirty4bpp, (byte)0x01);
            Array.Fill(snesPPU._dirty8bpp, (byte)0x01);
            Array.Fill(snesPPU._dirtyMode7Tiles, 0x01);
            snesPPU._dirtycgmode7 = 0x01;
            snesPPU._dirtycg8bpp = 0x01;
        }
        if (tileMaterials != null)
        {
            foreach (KeyValuePair<ValueTuple<int, Texture, uint>, TileMaterial> entry in tileMaterials)
            {
                entry.Value.refresh = true;
            }
        }
        mode7ModSceneChanged = true;
    }

    /// <summary>
    /// Call once per frame before any Get*Texture or ProcessMode7Textures call. It fetches or
    /// builds the palette from start-of-frame CGRAM and clears the upload flags, so
    /// GenerateTextures uploads only atlases used this frame. It also reloads the settings and mod
    /// data that decoding reads.
    /// </summary>
    public void StartFrame(SNESPPU ppu)
    {
        _gameSettings = MainMenuManager.Instance.GetGameSettings();
        palText = CalculatePalTexture(ppu.GetCGMemoryStartFrame());
        Array.Clear(texture2bitDirty, 0, 16);
        Array.Clear(texture4bitDirty, 0, 8);
        Array.Clear(texture8bitDirty, 0, 4);
        mode7Dirty = false;
        curModData = uiinterface.GetModData();
    }

    /// <summary>
    /// Switches the active scene. Tile materials pick it up lazily on their next GetTileMaterial
    /// call, and Mode 7 materials on the next ProcessMode7Textures.
    /// </summary>
    public void UpdateModSceneData(ModData.SceneData data)
    {
        modScene = data;
        globalScene = uiinterface.GetGlobalMaterialSceneData();
        mode7ModSceneChanged = true;

        if (tileMaterials != null)
        {
            foreach (KeyValuePair<ValueTuple<int, Texture, uint>, TileMaterial> entry in tileMaterials)
            {
                entry.Value.refresh = true;
            }
        }
    }

    /// <summary>
    /// Returns a cached texture when this exact CGRAM was seen before. Otherwise it reads 256
    /// little-endian 15-bit colours, so cgram must hold at least 512 bytes.
    /// </summary>
    public Texture2D CalculatePalTexture(byte[] cgram)
    {
        uint checksum = crc32.ComputeChecksum(cgram);
        if (!paletteTextures.ContainsKey(checksum))
        {
            Color[] colors = new Color[256];
            for (int i = 0; i < 512; i += 2)
            {
                int c = cgram[i] + (cgram[i + 1] << 8);
                // Each 5-bit channel is divided by 32 and floored at 1/255. For example, bytes
                // 0xFF 0x7F give c = 0x7FFF and 31/32 per channel, while 0x0000 gives 1/255 per
                // channel.
                colors[i / 2] = new Color(Mathf.Max(1f / 255f, (c & 0x1F) / 32f), Mathf.Max(1f / 255f, ((c >> 5) & 0x1F) / 32f), Mathf.Max(1f / 255f, ((c >> 10) & 0x1F) / 32f), 255f / 255f);
            }

            Texture2D t = new Texture2D(16, 16, TextureFormat.ARGB32, false, false);
            t.filterMode = FilterMode.Point;
            t.wrapMode = TextureWrapMode.Clamp;
            t.SetPixels(colors);
            t.Apply();
            paletteTextures.Add(checksum, t);
            return t;
        }
        return paletteTextures[checksum];
    }

    /// <summary>
    /// Returns (atlas, hi-res texture, tile UV origin in the atlas, tile CRC). The tile is decoded
    /// only while the PPU flags it dirty; otherwise cached results are returned.
    /// </summary>
    public (Texture2D, Texture2D, Vector2, uint) Get2bppTexture(int addr)
    {
        // For example, addr 0x1230 gives atlas 1, tile 0x123 = 291, texX 3 and texY 1. The offset
        // is then 3*2 + 1*512 = 518 and the UV origin is (3/32, 1/8).
        int _atlas = ((addr & 0xFFFF) / 0x1000);
        int _texnum = ((addr & 0xFFFF) >> 4);
        int _texX = ((_texnum & 0x1F));
        int _texY = ((_texnum >> 5) & 0x07);
        // Marked before the dirty check, so an atlas is re-uploaded in any frame it is used, even
        // if none of its tiles changed.
        texture2bitDirty[_atlas] = true;
        if (snesPPU._dirty2bpp[_texnum] != 0)
        {
            // Each tile row spans two texels, and the next row starts 64 texels later, one atlas
            // width.
            int offset = (_texX * 2) + (_texY * 64 * 8);
            byte[] ppumemory = snesPPU.GetPPUMemory();
            int a = addr;
            for (int i = 0; i < 16; i++)
            {
                crcbuf2bpp[i] = ppumemory[a + i];
            }
            bool anyPixelSet = false;
            for (int i = 0; i < 8; i++)
            {
                // Two bitplane bytes per row. Bit n of plane0 becomes bit 0 of a pixel index and
                // bit n of plane1 becomes bit 1.
                int plane0 = ppumemory[a];
                int plane1 = ppumemory[a + 1];
                a += 2;
                // Pass z=0 packs bits 0-3 of the planes into RGBA, and pass z=1 packs bits 4-7
                // after the shift. For example, plane0 = 0x01 and plane1 = 0x01 give cb0 = 3 and
                // the other three zero.
                for (int z = 0; z < 2; z++)
                {
                    int cb0 = (plane0 & 0x1) + ((plane1 & 0x1) << 1);
                    int cb1 = ((plane0 & 0x2) >> 1) + (plane1 & 0x2);
                    int cb2 = ((plane0 & 0x4) >> 2) + ((plane1 & 0x4) >> 1);
                    int cb3 = ((plane0 & 0x8) >> 3) + ((plane1 & 0x8) >> 2);
                    plane0 >>= 4;
                    plane1 >>= 4;
                    colors2bit[_atlas][offset + z] = new Color32((byte)cb0, (byte)cb1, (byte)cb2, (byte)cb3);
                    anyPixelSet |= (cb0 != 0) || (cb1 != 0) || (cb2 != 0) || (cb3 != 0);
                }
                offset += 64;
            }
            texture2bitClear[_texnum] = !anyPixelSet;
            uint crcResult = crc32.ComputeChecksum(crcbuf2bpp);
            texture2bitCRC[_texnum] = crcResult;
            // A replacement is used only if mod data has this CRC and hi-res enhancement is on.
            // Otherwise the default is written, so a tile whose bytes change loses an earlier
            // replacement.
            if ((curModData != null) && (curModData.tileUVModData != null) && (curModData.tileUVModData.ContainsKey(crcResult)) && !_gameSettings.disEnhanceHires)
            {
                textures2bitHires[_texnum] = curModData.tileUVModData[crcResult].uvModTexture;
            }
            else
            {
                textures2bitHires[_texnum] = normalResTexture;
            }
            // Clearing the flag lets later requests reuse this decode until the PPU flags the tile
            // again.
            snesPPU._dirty2bpp[_texnum] = 0;
        }
        (Texture2D, Texture2D, Vector2, uint) texdata = new(textures2bit[_atlas], textures2bitHires[_texnum], new Vector2((_texX / 32.0f), (_texY / 8.0f)), texture2bitCRC[_texnum]);
        // A null atlas makes GetTileMaterial return null for this tile.
        if (texture2bitClear[_texnum])
        {
            texdata.Item1 = null;
        }
        return texdata;
    }

    /// <summary>
    /// Same layout with 32-byte tiles. For example, addr 0x2460 gives atlas 1 and tile 291, the
    /// same atlas position as the 2bpp example.
    /// </summary>
    public (Texture2D, Texture2D, Vector2, uint) Get4bppTexture(int addr)
    {
        int _atlas = ((addr & 0xFFFF) / 0x2000);
        int _texnum = ((addr & 0xFFFF) >> 5);
        int _texX = ((_texnum & 0x1F));
        int _texY = ((_texnum >> 5) & 0x07);
        texture4bitDirty[_atlas] = true;
        if (snesPPU._dirty4bpp[_texnum] != 0)
        {
            int offset = (_texX * 2) + (_texY * 64 * 8);
            byte[] ppumemory = snesPPU.GetPPUMemory();
            int a = addr;
            for (int i = 0; i < 32; i++)
            {
                crcbuf4bpp[i] = ppumemory[a + i];
            }
            bool anyPixelSet = false;
            for (int i = 0; i < 8; i++)
            {
                int plane0 = ppumemory[a];
                int plane1 = ppumemory[a + 1];
                // Planes 2 and 3 of the same row sit 16 bytes after planes 0 and 1 and supply bits
                // 2 and 3 of each index.
                int plane2 = ppumemory[a + 16];
                int plane3 = ppumemory[a + 17];
                a += 2;
                for (int z = 0; z < 2; z++)
                {
                    int cb0 = (plane0 & 0x1) + ((plane1 & 0x1) << 1) + ((plane2 & 0x1) << 2) + ((plane3 & 0x1) << 3);
                    int cb1 = ((plane0 & 0x2) >> 1) + (plane1 & 0x2) + ((plane2 & 0x2) << 1) + ((plane3 & 0x2) << 2);
                    int cb2 = ((plane0 & 0x4) >> 2) + ((plane1 & 0x4) >> 1) + (plane2 & 0x4) + ((plane3 & 0x4) << 1);
                    int cb3 = ((plane0 & 0x8) >> 3) + ((plane1 & 0x8) >> 2) + ((plane2 & 0x8) >> 1) + (plane3 & 0x8);
                    plane0 >>= 4;
                    plane1 >>= 4;
                    plane2 >>= 4;
                    plane3 >>= 4;
                    colors4bit[_atlas][offset + z] = new Color32((byte)cb0, (byte)cb1, (byte)cb2, (byte)cb3);
                    anyPixelSet |= (cb0 != 0) || (cb1 != 0) || (cb2 != 0) || (cb3 != 0);
                }
                offset += 64;
            }
            texture4bitClear[_texnum] = !anyPixelSet;
            uint crcResult = crc32.ComputeChecksum(crcbuf4bpp);
            texture4bitCRC[_texnum] = crcResult;
            if ((curModData != null) && (curModData.tileUVModData != null) && (curModData.tileUVModData.ContainsKey(crcResult)) && !_gameSettings.disEnhanceHires)
            {
                textures4bitHires[_texnum] = curModData.tileUVModData[crcResult].uvModTexture;
            }
            else
            {
                textures4bitHires[_texnum] = normalResTexture;
            }
            snesPPU._dirty4bpp[_texnum] = 0;
        }
        (Texture2D, Texture2D, Vector2, uint) texdata = new(textures4bit[_atlas], textures4bitHires[_texnum], new Vector2((_texX / 32.0f), (_texY / 8.0f)), texture4bitCRC[_texnum]);
        if (texture4bitClear[_texnum])
        {
            texdata.Item1 = null;
        }
        return texdata;
    }

    /// <summary>
    /// Same layout with 64-byte tiles. For example, addr 0x48C0 gives atlas 1 and tile 291.
    /// </summary>
    public (Texture2D, Texture2D, Vector2, uint) Get8bppTexture(int addr)
    {
        int _atlas = ((addr & 0xFFFF) / 0x4000);
        int _texnum = ((addr & 0xFFFF) >> 6);
        int _texX = ((_texnum & 0x1F));
        int _texY = ((_texnum >> 5) & 0x07);
        texture8bitDirty[_atlas] = true;
        if (snesPPU._dirty8bpp[_texnum] != 0)
        {
            int offset = (_texX * 2) + (_texY * 64 * 8);
            byte[] ppumemory = snesPPU.GetPPUMemory();
            int a = addr;
            bool anyPixelSet = false;
            for (int i = 0; i < 64; i++)
            {
                crcbuf8bpp[i] = ppumemory[a + i];
            }
            for (int i = 0; i < 8; i++)
            {
                int plane0 = ppumemory[a];
                int plane1 = ppumemory[a + 1];
                int plane2 = ppumemory[a + 16];
                int plane3 = ppumemory[a + 17];
                // Planes 4-5 sit at +32 and planes 6-7 at +48, so each index is a full byte from 0
                // to 255.
                int plane4 = ppumemory[a + 32];
                int plane5 = ppumemory[a + 33];
                int plane6 = ppumemory[a + 48];
                int plane7 = ppumemory[a + 49];
                a += 2;
                for (int z = 0; z < 2; z++)
                {
                    int cb0 = (plane0 & 0x1) + ((plane1 & 0x1) << 1) + ((plane2 & 0x1) << 2) + ((plane3 & 0x1) << 3) + ((plane4 & 0x1) << 4) + ((plane5 & 0x1) << 5) + ((plane6 & 0x1) << 6) + ((plane7 & 0x1) << 7);
                    int cb1 = ((plane0 & 0x2) >> 1) + (plane1 & 0x2) + ((plane2 & 0x2) << 1) + ((plane3 & 0x2) << 2) + ((plane4 & 0x2) << 3) + ((plane5 & 0x2) << 4) + ((plane6 & 0x2) << 5) + ((plane7 & 0x2) << 6);
                    int cb2 = ((plane0 & 0x4) >> 2) + ((plane1 & 0x4) >> 1) + (plane2 & 0x4) + ((plane3 & 0x4) << 1) + ((plane4 & 0x4) << 2) + ((plane5 & 0x4) << 3) + ((plane6 & 0x4) << 4) + ((plane7 & 0x4) << 5);
                    int cb3 = ((plane0 & 0x8) >> 3) + ((plane1 & 0x8) >> 2) + ((plane2 & 0x8) >> 1) + (plane3 & 0x8) + ((plane4 & 0x8) << 1) + ((plane5 & 0x8) << 2) + ((plane6 & 0x8) << 3) + ((plane7 & 0x8) << 4);
                    plane0 >>= 4;
                    plane1 >>= 4;
                    plane2 >>= 4;
                    plane3 >>= 4;
                    plane4 >>= 4;
                    plane5 >>= 4;
                    plane6 >>= 4;
                    plane7 >>= 4;
                    colors8bit[_atlas][offset + z] = new Color32((byte)cb0, (byte)cb1, (byte)cb2, (byte)cb3);
                    anyPixelSet |= (cb0 != 0) || (cb1 != 0) || (cb2 != 0) || (cb3 != 0);

                }
                offset += 64;
            }
            texture8bitClear[_texnum] = !anyPixelSet;
            uint crcResult = crc32.ComputeChecksum(crcbuf8bpp);
            texture8bitCRC[_texnum] = crcResult;
            if ((curModData != null) && (curModData.tileUVModData != null) && (curModData.tileUVModData.ContainsKey(crcResult)) && !_gameSettings.disEnhanceHires)
            {
                textures8bitHires[_texnum] = curModData.tileUVModData[crcResult].uvModTexture;
            }
            else
            {
                textures8bitHires[_texnum] = normalResTexture;
            }
            snesPPU._dirty8bpp[_texnum] = 0;
        }
        (Texture2D, Texture2D, Vector2, uint) texdata = new(textures8bit[_atlas], textures8bitHires[_texnum], new Vector2((_texX / 32.0f), (_texY / 8.0f)), texture8bitCRC[_texnum]);
        if (texture8bitClear[_texnum])
        {
            texdata.Item1 = null;
        }
        return texdata;
    }

    public Texture2D GetPalTexture()
    {
        return palText;
    }

    /// <summary>
    /// Pushes the CPU buffers of marked atlases, plus the Mode 7 atlas if any of its tiles was
    /// re-decoded. Call after the frame's Get*Texture and ProcessMode7Textures calls; pixels
    /// written after this call wait for the next frame's upload.
    /// </summary>
    public void GenerateTextures()
    {
        for (int i = 0; i < 16; i++)
        {
            if (texture2bitDirty[i])
            {
                textures2bit[i].SetPixels32(colors2bit[i]);
                textures2bit[i].Apply();

            }
        }
        for (int i = 0; i < 8; i++)
        {
            if (texture4bitDirty[i])
            {
                textures4bit[i].SetPixels32(colors4bit[i]);
                textures4bit[i].Apply();
            }
        }
        for (int i = 0; i < 4; i++)
        {
            if (texture8bitDirty[i])
            {
                textures8bit[i].SetPixels32(colors8bit[i]);
                textures8bit[i].Apply();
            }
        }
        if (mode7Dirty)
        {
            mode7texture.SetPixels32(mode7colors);
            mode7texture.Apply();
        }

    }
    
    public ModData.SceneData GetCurrentScene()
    {
        return modScene;
    }

    /// <summary>
    /// Returns null for blank tiles. For example, pri 3 and bgno 2 give hash 203; because pri stays
    /// below 100, different backgrounds never share a hash. Materials are created once per key and
    /// kept for the object's lifetime.
    /// </summary>
    public Material GetTileMaterial(Texture2D tex, int pri, int bgno, uint crc)
    {
        if (tex != null)
        {
            int hash = pri + (bgno*100);
            if (!tileMaterials.ContainsKey(new ValueTuple<int, Texture, uint>(hash, tex, crc)))
            {
                Material newMat = new Material(tileMaterial);
                newMat.mainTexture = tex;
                newMat.renderQueue = renPriorities[pri];
                TileMaterial t = new TileMaterial();
                t.material = newMat;
                t.refresh = false;
                tileMaterials.Add(new ValueTuple<int, Texture, uint>(hash, tex, crc), t);
                // A new material gets its mod settings immediately, so it starts with refresh
                // false.
                ModData.MaterialData mat = GetModMaterial(modScene, bgno, crc);
                ApplyModMatToMaterial(mat, newMat);
                return newMat;
            }
            else
            {
                // Re-applies mod settings only when ClearCache or UpdateModSceneData has flagged
                // this entry.
                if(tileMaterials[new ValueTuple<int, Texture, uint>(hash, tex, crc)].refresh)
                {
                    ModData.MaterialData mat = GetModMaterial(modScene, bgno, crc);
                    ApplyModMatToMaterial(mat, tileMaterials[new ValueTuple<int, Texture, uint>(hash, tex, crc)].material);
                    tileMaterials[new ValueTuple<int, Texture, uint>(hash, tex, crc)].refresh = false;
                }
            }
            return tileMaterials[new ValueTuple<int, Texture, uint>(hash, tex, crc)].material;
        }
        return null;
    }

    /// <summary>
    /// bgno selects the filter: 0-3 BG1-4, 4 OBJ, 5 colour, 6 Mode 7. For a scene other than the
    /// global one, the lookup tries the global scene's high-priority entries first. It then tries
    /// the scene's own entries whose highPriority equals hiPriority, and finally the global scene's
    /// normal entries. A null scene returns null without consulting the global one. The first match
    /// wins.
    /// </summary>
    public ModData.MaterialData GetModMaterial(ModData.SceneData scene, int bgno, uint crc, bool hiPriority = false)
    {
        if (scene == null || scene.materials == null)
        {
            return null;
        }

        if (scene != globalScene && globalScene != null)
        {
            // In the recursive call scene equals globalScene, so the recursion goes only one level
            // deep.
            ModData.MaterialData gmat = GetModMaterial(globalScene, bgno, crc, true);
            if (gmat != null)
            {
                return gmat;
            }
        }

        for (int i = 0; i < scene.materials.Count; i++)
        {
            if (scene.materials[i].highPriority == hiPriority)
            {
                bool pass = false;
                if (scene.materials[i].filtBG1 && bgno == 0) pass = true;
                if (scene.materials[i].filtBG2 && bgno == 1) pass = true;
                if (scene.materials[i].filtBG3 && bgno == 2) pass = true;
                if (scene.materials[i].filtBG4 && bgno == 3) pass = true;
                if (scene.materials[i].filtOBJ && bgno == 4) pass = true;
                if (scene.materials[i].filtCol && bgno == 5) pass = true;
                if (scene.materials[i].filtM7 && bgno == 6) pass = true;

                if (pass)
                {
                    // A null or empty includeTiles list allows every CRC, and excludeTiles rejects
                    // a tile even if it is included.
                    if (scene.materials[i].includeTiles != null && scene.materials[i].includeTiles.Count > 0 && !scene.materials[i].includeTiles.Contains(crc))
                    {
                        pass = false;
                    }
                    if (scene.materials[i].excludeTiles != null && scene.materials[i].excludeTiles.Count > 0 && scene.materials[i].excludeTiles.Contains(crc))
                    {
                        pass = false;
                    }
                    if (pass)
                    {
                        return scene.materials[i];
                    }
                }
            }
        }

        if (scene != globalScene && globalScene != null)
        {
            return GetModMaterial(globalScene, bgno, crc, false);
        }

        return null;
    }

    /// <summary>
    /// Reads _gameSettings, so StartFrame or ClearCache must have run first. With no mod material,
    /// or with texture enhancement off, only _TextureValues is zeroed and previously set maps stay
    /// on the material.
    /// </summary>
    public void ApplyModMatToMaterial(ModData.MaterialData modMat, Material mat)
    {

        if (modMat == null || _gameSettings.disEnhanceTextures)
        {
            mat.SetVector("_TextureValues", new Vector4(0f, 0f, 0f, 0f));
            return;
        }
        if (!string.IsNullOrEmpty(modMat.normalMapName) && normalMapRef.ContainsKey(modMat.normalMapName))
        {
            mat.SetTexture("_NormalMap1", normalMapRef[modMat.normalMapName]);
        }
        else
        {
            mat.SetTexture("_NormalMap1", ppurender.normalMapNeutral);
        }
        // If the name is missing or unknown, whatever _TextureMap1 the material already had is
        // kept.
        if (!string.IsNullOrEmpty(modMat.textureMapName) && textureMapRef.ContainsKey(modMat.textureMapName))
        {
            mat.SetTexture("_TextureMap1", textureMapRef[modMat.textureMapName]);
        }

        // Packs (normal map scale, lighting, texture map scale, texture intensity) into one shader
        // vector.
        mat.SetVector("_TextureValues", new Vector4(modMat.normalMapScale, modMat.lightingVal, modMat.textureMapScale, modMat.textureIntensity));
    }

    /// <summary>
    /// Returns the same field arrays on every call, so their contents are overwritten by the next
    /// call. Mode 7 pixel indices are the odd bytes of PPU memory: pixel (x, y) of tile n is at ((x
    /// + 8y + 64n) * 2) + 1.
    /// </summary>
    public (Material[], bool[], bool[], Mesh[]) ProcessMode7Textures(bool extbgMode, bool directColor)
    {
        byte[] mem = snesPPU.GetPPUMemory();
        byte[] pal = snesPPU.GetCGMemoryStartFrame();
        for (int y = 0; y < 8; y++)
        {
            for (int x = 0; x < 8; x++)
            {
                // Gathers tile 0's indices and the CGRAM colours they select; the CRC covers only
                // those colour bytes.
                int m7ofs = ((x + (y * 8)) * 2) + 1;
                int m7palofs = mem[m7ofs] * 2;
                tile0Indices[y + (x * 8)] = mem[m7ofs];
                tile0Bytes[(y + (x * 8)) * 2] = pal[m7palofs];
                tile0Bytes[(y + (x * 8)) * 2 + 1] = pal[m7palofs + 1];
            }
        }
        uint crc = crc32.ComputeChecksum(tile0Bytes);
        // Both tile 0 textures are rebuilt only when that CRC differs from the previous call.
        if (crc != lastTile0Crc)
        {
            for (int y = 0; y < 8; y++)
            {
                for (int x = 0; x < 8; x++)
                {
                    int c = tile0Bytes[(y + (x * 8)) * 2] + (tile0Bytes[(y + (x * 8)) * 2 + 1] << 8);
                    // Index 0 is transparent. Other pixels take 5-bit channels divided by 31, so
                    // 0x7FFF gives white, with alpha 102/255.
                    if (tile0Indices[y + (x * 8)] == 0)
                    {
                        tile0cols[(x) + (y * 8)] = new Color(0f, 0f, 0f, 0f);
                    }
                    else
                    {
                        tile0cols[(x) + (y * 8)] = new Color((c & 0x1F) / 31.0f, ((c >> 5) & 0x1F) / 31.0f, ((c >> 10) & 0x1F) / 31.0f, 102f / 255f);
                    }
                }
            }
            mode7Tile0.SetPixels(tile0cols);
            mode7Tile0.Apply();
            // The EXTBG variant uses only the low 7 bits for palette lookup and transparency, so
            // index 0x80 is transparent here but not in mode7Tile0. This overwrites tile0Bytes,
            // but lastTile0Crc keeps the unmasked CRC and the next call refills tile0Bytes
            // unmasked.
            for (int y = 0; y < 8; y++)
            {
                for (int x = 0; x < 8; x++)
                {
                    int m7ofs = ((x + (y * 8)) * 2) + 1;
                    int m7palofs = (mem[m7ofs] & 0x7F) * 2;
                    tile0Indices[y + (x * 8)] = mem[m7ofs];
                    tile0Bytes[(y + (x * 8)) * 2] = pal[m7palofs];
                    tile0Bytes[(y + (x * 8)) * 2 + 1] = pal[m7palofs + 1];
                }
            }
            for (int y = 0; y < 8; y++)
            {
                for (int x = 0; x < 8; x++)
                {
                    if ((tile0Indices[y + (x * 8)] & 0x7F) == 0)
                    {
                        tile0cols[(x) + (y * 8)] = new Color(0f, 0f, 0f, 0f);
                    }
                    else
                    {
                        int c = tile0Bytes[(y + (x * 8)) * 2] + (tile0Bytes[(y + (x * 8)) * 2 + 1] << 8);
                        tile0cols[(x) + (y * 8)] = new Color((c & 0x1F) / 31.0f, ((c >> 5) & 0x1F) / 31.0f, ((c >> 10) & 0x1F) / 31.0f, 102f / 255f);
                    }
                }
            }
            mode7Tile0extbg.SetPixels(tile0cols);
            mode7Tile0extbg.Apply();
            lastTile0Crc = crc;
        }

        for (int _texnum = 0; _texnum < 256; _texnum++)
        {
            // Reset for every tile, so after the call only tiles decoded in this call report a
            // change.
            mode7Changed[_texnum] = false;
            if (snesPPU._dirtyMode7Tiles[_texnum] != 0)
            {
                bool anyPixelSet = false;
                // 32 tiles per atlas row and 8 rows. For example, tile 40 gives texX 8, texY 1 and
                // _UVPal (0.25, 0.125).
                int _texX = (_texnum % 32);
                int _texY = (_texnum / 32);
                Vector4 uvPal = new Vector4((_texX / 32.0f), (_texY / 8.0f), 0f, 0f);
                int offset = (_texX * 2) + (_texY * 64 * 8);
                for (int y = 0; y < 8; y++)
                {
                    // Each pass packs four consecutive pixels, 2 bytes apart in the interleaved
                    // memory, into one texel, giving two texels per row as in the other atlases.
                    for (int x = 0; x < 8; x += 4)
                    {
                        int m7ofs = ((x + (y * 8) + (_texnum * 64)) * 2) + 1;
                        byte c0 = mem[m7ofs];
                        byte c1 = mem[m7ofs + 2];
                        byte c2 = mem[m7ofs + 4];
                        byte c3 = mem[m7ofs + 6];
                        mode7colors[offset + (x / 4)] = new Color32(c0, c1, c2, c3);
                        anyPixelSet |= (c0 != 0) || (c1 != 0) || (c2 != 0) || (c3 != 0);
                        // crcbuf8bpp receives the tile's 64 indices in row order, so the CRC
                        // depends only on pixel content.
                        crcbuf8bpp[x + (y * 8)] = mem[m7ofs];
                        crcbuf8bpp[x + 1 + (y * 8)] = mem[m7ofs + 2];
                        crcbuf8bpp[x + 2 + (y * 8)] = mem[m7ofs + 4];
                        crcbuf8bpp[x + 3 + (y * 8)] = mem[m7ofs + 6];

                    }
                    offset += 64;
                }
                mode7Material[_texnum].SetVector("_UVPal", uvPal);
                mode7Material[_texnum].SetFloat("_ExtBG", extbgMode ? 1f : 0f);
                uint crcResult = crc32.ComputeChecksum(crcbuf8bpp);
                if ((curModData != null) && (curModData.tileUVModData != null) && (curModData.tileUVModData.ContainsKey(crcResult)) && !_gameSettings.disEnhanceHires)
                {
                    mode7Material[_texnum].SetTexture("_HiResTexture", curModData.tileUVModData[crcResult].uvModTexture);
                }
                else
                {
                    mode7Material[_texnum].SetTexture("_HiResTexture", normalResTexture);
                }
                mode7crc[_texnum] = crcResult;
                ModData.MaterialData mat = GetModMaterial(modScene, 6, crcResult);
                ApplyModMatToMaterial(mat, mode7Material[_texnum]);
                snesPPU._dirtyMode7Tiles[_texnum] = 0;
                mode7Dirty = true;
                mode7Changed[_texnum] = true;
                mode7Clear[_texnum] = !anyPixelSet;
                // Uses a mod mesh when one exists for this CRC and 3D enhancement is on; otherwise
                // null.
                if ((curModData != null) && (curModData.tile3DModData != null) && (curModData.tile3DModData.ContainsKey(crcResult)) && !_gameSettings.disEnhance3D)
                {
                    mode7meshes[_texnum] = curModData.tile3DModData[crcResult].meshData;
                }
                else
                {
                    mode7meshes[_texnum] = null;
                }
            }
            // Set on every call for every tile, because palText can change each frame and
            // directColor can switch between calls.
            mode7Material[_texnum].SetTexture("_PalText", (directColor ? directColorPalette : palText));
            // Re-applies mod settings using each tile's stored CRC, covering tiles that were not
            // re-decoded in this call.
            if (mode7ModSceneChanged)
            {
                ModData.MaterialData mat = GetModMaterial(modScene, 6, mode7crc[_texnum]);
                ApplyModMatToMaterial(mat, mode7Material[_texnum]);
            }
        }
        mode7ModSceneChanged = false;
        return (mode7Material, mode7Clear, mode7Changed, mode7meshes);
    }
}
