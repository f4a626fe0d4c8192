// Stand-in for the renderer that draws the picture unit's layers (not rebuilt): it keeps the
// screen material, the layer switches and the neutral normal map, and owns and drives
// TileTextureGen as a renderer does each frame (the palette, the tiles of each shown layer and the
// sprites, mode 7, the texture upload), so the tile code runs on the frame's data. It draws nothing.
using System.IO;
using UnityEngine;

public class PPURenderer : MonoBehaviour
{
    public Material screenMat;
    public Material tileMaterial;
    public Material mode7TileMaterial;
    public Texture normalMapNeutral;
    public SNESPPU snesPPU;

    public bool disableBG1;
    public bool disableBG2;
    public bool disableBG3;
    public bool disableBG4;
    public bool disableObj;

    private TileTextureGen _tileTextureGen;
    // The generator it drives, for a look at its textures and materials.
    public TileTextureGen tileTextureGen { get { return _tileTextureGen; } }
    private Crc32 _crc32 = new Crc32();

    private static readonly int[][] kBGBits =
    {
        new[] { 2, 4, 4, 8, 8, 4, 4, 0 },
        new[] { 2, 4, 4, 4, 2, 2, 0, 0 },
        new[] { 2, 0, 0, 0, 0, 0, 0, 0 },
        new[] { 2, 0, 0, 0, 0, 0, 0, 0 },
    };
    private static readonly int[] kObjSizeAX = { 1, 1, 1, 2, 2, 4, 2, 2 };
    private static readonly int[] kObjSizeAY = { 1, 1, 1, 2, 2, 4, 4, 4 };
    private static readonly int[] kObjSizeBX = { 2, 4, 8, 4, 8, 8, 4, 4 };
    private static readonly int[] kObjSizeBY = { 2, 4, 8, 4, 8, 8, 8, 4 };

    public void Init()
    {
        _tileTextureGen = new TileTextureGen();
        _tileTextureGen.Init(_crc32, this, snesPPU.masterExecutor.uiInterface, snesPPU, tileMaterial, mode7TileMaterial);
    }

    public void ResetRenderer()
    {
        _tileTextureGen.ClearCache();
    }

    public void ClearCache()
    {
        _tileTextureGen.ClearCache();
    }

    public void UpdateModData(ModData.SceneData data)
    {
        _tileTextureGen.UpdateModSceneData(data);
    }

    public void GenerateBackgrounds()
    {
        _tileTextureGen.StartFrame(snesPPU);
        byte[] regs = snesPPU._ppuStartFrame;
        if ((regs[0x00] & 0x80) == 0)
        {
            int mode = regs[0x05] & 7;
            int layers = regs[0x2C] | regs[0x2D];
            bool[] disabled = { disableBG1, disableBG2, disableBG3, disableBG4 };
            if (mode == 7)
            {
                if ((layers & 1) != 0 && !disableBG1)
                {
                    _tileTextureGen.ProcessMode7Textures((regs[0x33] & 0x40) != 0, (regs[0x30] & 0x01) != 0);
                }
            }
            else
            {
                for (int bg = 0; bg < 4; bg++)
                {
                    if (kBGBits[bg][mode] != 0 && (layers & (1 << bg)) != 0 && !disabled[bg])
                    {
                        GenerateLayer(bg, kBGBits[bg][mode], regs);
                    }
                }
            }
            if ((layers & 0x10) != 0 && !disableObj)
            {
                GenerateSprites(regs);
            }
        }
        _tileTextureGen.GenerateTextures();
    }

    private (Texture2D, Texture2D, Vector2, uint) GetTexture(int bits, int addr)
    {
        switch (bits)
        {
            case 2:
                return _tileTextureGen.Get2bppTexture(addr);
            case 4:
                return _tileTextureGen.Get4bppTexture(addr);
            default:
                return _tileTextureGen.Get8bppTexture(addr);
        }
    }

    private void GenerateLayer(int bg, int bits, byte[] regs)
    {
        byte[] vram = snesPPU.GetPPUMemory();
        int charBase = bg < 2 ? regs[0x0B] : regs[0x0C];
        charBase = ((bg & 1) == 0 ? (charBase & 0x0F) : (charBase >> 4)) << 13;
        byte sc = regs[0x07 + bg];
        int mapBase = (sc & 0xFC) << 9;
        int big = (regs[0x05] >> (4 + bg)) & 1;
        // Tiles are chosen from each layer's scroll at the frame's start, so scroll changes made
        // during the frame do not change which tiles are fetched, unlike on the console, where
        // they take effect on later lines.
        int[] scrollX = { snesPPU._startScrollXBG1, snesPPU._startScrollXBG2, snesPPU._startScrollXBG3, snesPPU._startScrollXBG4 };
        int[] scrollY = { snesPPU._startScrollYBG1, snesPPU._startScrollYBG2, snesPPU._startScrollYBG3, snesPPU._startScrollYBG4 };
        int rows = (snesPPU.IsOverscan() ? 240 : 224) / 8 + 1;
        for (int ty = 0; ty < rows; ty++)
        {
            for (int tx = 0; tx < 33; tx++)
            {
                int cellX = (scrollX[bg] >> 3) + tx;
                int cellY = (scrollY[bg] >> 3) + ty;
                int entryAddr = (mapBase + TileMapOffset(cellX >> big, cellY >> big, sc)) & 0xFFFF;
                int entry = vram[entryAddr] | (vram[(entryAddr + 1) & 0xFFFF] << 8);
                int tileNum = entry & 0x3FF;
                if (big != 0)
                {
                    int subX = (cellX & 1) ^ ((entry >> 14) & 1);
                    int subY = (cellY & 1) ^ ((entry >> 15) & 1);
                    tileNum += subX + subY * 16;
                }
                int addr = (charBase + (tileNum & 0x3FF) * bits * 8) & 0xFFFF;
                (Texture2D, Texture2D, Vector2, uint) tex = GetTexture(bits, addr);
                _tileTextureGen.GetTileMaterial(tex.Item1, (3 - bg) + (((entry >> 13) & 1) != 0 ? 4 : 0), bg, tex.Item4);
            }
        }
    }

    private static int TileMapOffset(int x, int y, byte sc)
    {
        int offset = 0;
        if ((sc & 0x01) != 0)
        {
            if ((x & 0x20) != 0)
                offset += 0x800;
            if ((sc & 0x02) != 0 && (y & 0x20) != 0)
                offset += 0x1000;
        }
        else if ((sc & 0x02) != 0 && (y & 0x20) != 0)
        {
            offset += 0x800;
        }
        return offset + (x & 0x1F) * 2 + (y & 0x1F) * 64;
    }

    private void GenerateSprites(byte[] regs)
    {
        byte[] oam = snesPPU.GetStartFrameOAMMemory();
        byte obsel = regs[0x01];
        int objSize = (obsel >> 5) & 7;
        int objBase = (obsel & 7) << 14;
        int objOfs = (((obsel >> 3) & 3) + 1) << 13;
        // Each sprite not skipped below has its tiles fetched, with no per-line limit; the console
        // shows at most 32 sprites and 34 tiles on a line.
        for (int i = 0; i < 128; i++)
        {
            int hi = (oam[512 + (i >> 2)] >> ((i & 3) * 2)) & 3;
            int x = oam[i * 4] | ((hi & 1) << 8);
            int y = oam[i * 4 + 1];
            int name = oam[i * 4 + 2];
            int attr = oam[i * 4 + 3];
            int w = (hi & 2) != 0 ? kObjSizeBX[objSize] : kObjSizeAX[objSize];
            int h = (hi & 2) != 0 ? kObjSizeBY[objSize] : kObjSizeAY[objSize];
            if ((x >= 256 && x + w * 8 <= 512) || (y >= 224 && y + h * 8 <= 256))
            {
                continue;
            }
            for (int ty = 0; ty < h; ty++)
            {
                for (int tx = 0; tx < w; tx++)
                {
                    int n = (((name & 0x0F) + tx) & 0x0F) | (((name & 0xF0) + ty * 16) & 0xF0);
                    int addr = (objBase + ((attr & 1) != 0 ? objOfs : 0) + n * 32) & 0xFFFF;
                    (Texture2D, Texture2D, Vector2, uint) tex = _tileTextureGen.Get4bppTexture(addr);
                    _tileTextureGen.GetTileMaterial(tex.Item1, 8 + ((attr >> 4) & 3), 4, tex.Item4);
                }
            }
        }
    }

    public void OutputPPUFrame(StreamWriter writer)
    {
        for (int i = 0; i <= 0x33; i++)
        {
            writer.WriteLine((0x2100 + i).ToString("X4") + ": " + snesPPU._ppuStartFrame[i].ToString("X2"));
        }
        for (int i = 0; i < snesPPU._curPPUChangeIdx; i++)
        {
            SNESPPU.PPULineChange change = snesPPU._ppuLineChanges[i];
            writer.WriteLine("L" + change.lineNo + " " + change.address.ToString("X4") + ": " + change.val.ToString("X2"));
        }
    }
}
