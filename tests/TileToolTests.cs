/*
 * These tests boot a game in a fresh TestScene and write the picture unit's registers through the
 * core memory map. Vram, Cgram, Port and Bg1 set up VRAM, CGRAM, OAM, scroll and HDMA, and frames
 * are run so the renderer and UI pick the writes up. The tests then read UI tile lists,
 * TileTextureGen atlases and materials, and editor overlays. Mod scenes are built with Mod, Scene
 * and Mat and applied with Use, in that order. Each test disposes its own TestScene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using TD = EmuUIInterface.TileData;

// The tile tools and tile textures, on VRAM, CGRAM and OAM that a game writes through the memory
// map to the picture unit's ports, and on mod scenes made here.
public class TileToolTests
{
    /// <summary>
    /// Colours are 15-bit BGR with five bits per channel, so 0x001F is full red (1, 0, 0) and
    /// 0x03E0 is full green (0, 1, 0).
    /// </summary>
    static readonly Color Red = Col(0x001F), Green = Col(0x03E0);

    /// <summary>
    /// After this returns, two frames have run: one before the ROM is loaded and the load frame
    /// inside LoadRom.
    /// </summary>
    static TestScene Game()
    {
        TestScene t = new TestScene();
        t.Frames(1);
        t.LoadRom(Roms.Image());
        return t;
    }

    // Writes to consecutive registers, or (Port) to one register again and again.
    static void W(TestScene t, uint addr, params byte[] v) { for (int i = 0; i < v.Length; i++) t.scene.executor.CoreMemoryMap.WriteMem(addr + (uint)i, v[i]); }

    /// <summary>
    /// This suits ports that advance on their own, such as the CGRAM port (low byte then high byte)
    /// and the OAM data port.
    /// </summary>
    static void Port(TestScene t, uint addr, params byte[] v) { foreach (byte b in v) W(t, addr, b); }

    /// <summary>
    /// byteAddr must be even, since the word address drops its low bit; data bytes then go to
    /// alternating low and high data ports.
    /// </summary>
    static void Vram(TestScene t, int byteAddr, byte[] data)
    {
        // 0x80 on 0x2115 makes the address step one word after each high-byte write. The word
        // address byteAddr >> 1 goes low byte then high byte, e.g. 0x2010 becomes word 0x1008,
        // written as 0x08, 0x10.
        W(t, 0x2115, 0x80, (byte)(byteAddr >> 1), (byte)(byteAddr >> 9));
        // Even-indexed bytes go to 0x2118 (low) and odd-indexed bytes to 0x2119 (high), so each
        // pair fills one word.
        for (int i = 0; i < data.Length; i++) W(t, (uint)(0x2118 + (i & 1)), data[i]);
    }

    /// <summary>
    /// Sets the CGRAM index, then writes the 15-bit colour low byte first, e.g. 0x7C1F goes as
    /// 0x1F, 0x7C.
    /// </summary>
    static void Cgram(TestScene t, int index, int bgr)
    {
        W(t, 0x2121, (byte)index);
        Port(t, 0x2122, (byte)bgr, (byte)(bgr >> 8));
    }

    // A tile in planar form; pixel x of a row is bit x of its planes.
    static byte[] Tile(int bpp, Func<int, int, int> px)
    {
        // A tile takes 8 bytes per plane: 16 for 2bpp, 32 for 4bpp, 64 for 8bpp.
        byte[] b = new byte[bpp * 8];
        // i walks pixel by plane: pixel p = i / bpp (x = p % 8, y = p / 8), plane = i % bpp.
        // Planes pair up in 16-byte blocks, row y at bytes 2y and 2y + 1. E.g. 4bpp value 0x0B
        // sets planes 0, 1 and 3 at pixel (0, 0), giving bit 0 in bytes 0, 1 and 17.
        for (int i = 0; i < 64 * bpp; i++)
            if (((px(i / bpp % 8, i / bpp / 8) >> (i % bpp)) & 1) != 0)
                b[i % bpp / 2 * 16 + i / bpp / 8 * 2 + i % 2] |= (byte)(1 << (i / bpp % 8));
        return b;
    }

    /// <summary>
    /// Each 5-bit channel is scaled by 1/31, so 0x7C1F gives (1, 0, 1).
    /// </summary>
    static Color Col(int bgr) => new Color((bgr & 31) / 31f, ((bgr >> 5) & 31) / 31f, ((bgr >> 10) & 31) / 31f);

    // BG1 (with sprites) in the given mode, its map at 0x800, its tiles at 0x2000, map cells (x, y, entry).
    static void Bg1(TestScene t, byte mode, params int[] cells)
    {
        // The map is 32 cells wide with two bytes per entry, e.g. cell (3, 2) lands at byte 0x800
        // + 67 * 2 = 0x886.
        for (int i = 0; i < cells.Length; i += 3) Vram(t, 0x800 + (cells[i] + cells[i + 1] * 32) * 2, new[] { (byte)cells[i + 2], (byte)(cells[i + 2] >> 8) });
        // 0x2105 gets the mode, 0x2106 is cleared, and 0x04 in 0x2107 puts the BG1 map at word
        // 0x400, byte 0x800. Bit 4 of mode (0x10) selects 16x16 BG1 tiles.
        W(t, 0x2105, mode, 0, 0x04);
        // Char base 1 places BG1 tiles at word 0x1000, byte 0x2000; a tile n is found at 0x2000 +
        // n * 8 * bpp.
        W(t, 0x210B, 0x01);
        // 0x11 enables BG1 and sprites on the main screen; 0x0F on 0x2100 then ends forced blank
        // at full brightness.
        W(t, 0x212C, 0x11);
        W(t, 0x2100, 0x0F);
    }

    /// <summary>
    /// The tests use layer 0 for BG1, 4 for sprites and 5 for mode 7; line selects the scanline
    /// whose register state is used, 128 by default.
    /// </summary>
    static List<TD> Tiles(TestScene t, int layer, int line = 128) => t.scene.ui.GetTiles(layer, Vector3.zero, line);

    /// <summary>
    /// Single throws unless exactly one tile has that centre, so a duplicated or missing tile fails
    /// here.
    /// </summary>
    static TD At(List<TD> tiles, float x, float y) => tiles.Single(d => d.centerPos == new Vector3(x, y, 0));

    /// <summary>
    /// The same ModData goes both to the menu and to the UI.
    /// </summary>
    static ModData Mod(TestScene t, params ModData.SceneData[] scenes)
    {
        ModData md = t.scene.menu.modData = new ModData { sceneData = scenes.ToList() };
        t.scene.ui.SetModData(md);
        return md;
    }

    /// <summary>
    /// For v = 2 the values come out as 2, 0.2, 3 and 0.1, the order the asserts read back from
    /// _TextureValues. The include and exclude lists stay null unless a CRC is given.
    /// </summary>
    static ModData.MaterialData Mat(float v, bool hi = false, uint? only = null, uint? not = null, string normal = null) => new ModData.MaterialData
    {
        highPriority = hi, filtBG1 = true, filtM7 = true, normalMapName = normal, normalMapScale = v, lightingVal = v / 10, textureMapScale = v + 1, textureIntensity = v / 20,
        includeTiles = only.HasValue ? new List<uint> { only.Value } : null, excludeTiles = not.HasValue ? new List<uint> { not.Value } : null,
    };

    static ModData.SceneData Scene(string name, bool global, params ModData.MaterialData[] mats) => new ModData.SceneData { sceneName = name, globalMaterialScene = global, materials = mats.ToList() };

    /// <summary>
    /// The mod data and the scene must both be set before RefreshModData reapplies them.
    /// </summary>
    static void Use(TestScene t, ModData md, string scene)
    {
        t.scene.ui.SetModData(md);
        t.scene.ui.SetCurrentScene(scene);
        t.scene.ui.RefreshModData();
    }

    /// <summary>
    /// Each case is a BG1 depth: mode 0 is 2bpp, mode 1 is 4bpp and mode 3 is 8bpp. The index fills
    /// that depth's bits (3, 0x0B, 0xC5), so every plane is exercised.
    /// </summary>
    [Theory]
    [InlineData(0, 2, 3)]
    [InlineData(1, 4, 0x0B)]
    [InlineData(3, 8, 0xC5)]
    public void BackgroundTilesDecodeInEachDepthForThePreviewAndTheTextures(byte mode, int bpp, int index)
    {
        using TestScene t = Game();
        Cgram(t, index, 0x7C1F);
        // 8 * bpp is one tile's size, so this is tile 1, the entry placed at map cell (3, 2)
        // below.
        int addr = 0x2000 + 8 * bpp;
        Vram(t, addr, Tile(bpp, (x, y) => x == 0 && y == 0 ? index : 0));
        Bg1(t, mode, 3, 2, 1);
        t.Frames(2);

        TD td = At(Tiles(t, 0), -17.5f, 12.5f);
        // Pixel 0 has the palette colour and pixel 1, index 0, is clear. tilesInt holds the raw
        // BGR and colIdx the palette index.
        Assert.Equal((Col(0x7C1F), 0f, 0x7C1F, index), (td.tiles[0], td.tiles[1].a, td.tilesInt[0], td.colIdx[0]));

        // The renderer drove the generator in the frame: the atlas holds the palette index.
        TileTextureGen gen = t.scene.executor.snesRenderer.tileTextureGen;
        var tex = bpp == 2 ? gen.Get2bppTexture(addr) : bpp == 4 ? gen.Get4bppTexture(addr) : gen.Get8bppTexture(addr);
        // Tile 1 falls at pixel index (1 & 31) * 2 = 2 of the atlas array, whose red channel holds
        // the palette index.
        int n = addr / (8 * bpp);
        Assert.Equal(new Color32((byte)index, 0, 0, 0), tex.Item1.GetPixels32()[(n & 31) * 2 + ((n >> 5) & 7) * 512]);
        // The atlas entry and the preview tile carry the same CRC, which links tiles to mod data.
        Assert.Equal(td.crcValue, tex.Item4);
        Assert.Equal(new Color32(247, 1, 247, 255), gen.GetPalTexture().GetPixels32()[index]);
    }

    // One tile whose tile base the game switches at line 64 by HDMA: base 0x2000 red, 0x4000 green.
    static void MidFrameTileBase(TestScene t)
    {
        Cgram(t, 1, 0x001F);
        Cgram(t, 2, 0x03E0);
        Vram(t, 0x2010, Tile(2, (x, y) => 1));
        Vram(t, 0x4010, Tile(2, (x, y) => 2));
        Bg1(t, 0, 3, 2, 1);
        W(t, 0x7E1000, 0x40, 0x01, 0x01, 0x02, 0x00);
        // Channel 0 setup: mode 0 writes one byte per line, target 0x0B selects 0x210B, and the
        // table sits at 0x7E1000.
        W(t, 0x4300, 0x00, 0x0B, 0x00, 0x10, 0x7E);
        // Bit 0 of 0x420C turns on HDMA channel 0, which runs from the next frame.
        W(t, 0x420C, 0x01);
        t.Frames(2);
    }

    [Fact]
    public void BigTilesScrollAndMidFrameChangesPlaceAndPickTheTiles()
    {
        using TestScene t = Game();
        MidFrameTileBase(t);
        Assert.Equal(Red, At(Tiles(t, 0, 10), -17.5f, 12.5f).tiles[5]);
        Assert.Equal(Green, At(Tiles(t, 0, 128), -17.5f, 12.5f).tiles[5]);

        // 16x16 tiles: entry 2 at map cell (1, 1) puts tile 19 at cell (3, 3); scroll moves it.
        W(t, 0x420C, 0x00);
        Vram(t, 0x2010, new byte[16]);
        Vram(t, 0x2000 + 19 * 16, Tile(2, (x, y) => 1));
        // Entry 2 in a 16x16 cell spans tiles 2, 3, 18 and 19; only 19 has pixels, and it is the
        // bottom-right quarter of map cell (1, 1).
        Bg1(t, 0x10, 3, 2, 0, 1, 1, 2);
        t.Frames(2);
        // In the cases asserted here, screen cell (col, row) is centred at (col - 20.5, 14.5 -
        // row): (3, 3) gives (-17.5, 11.5).
        Assert.Equal(new Vector3(-17.5f, 11.5f, 0), Tiles(t, 0).Single().centerPos);
        // Horizontal scroll 8 and vertical scroll 16 move the tile one cell left and two up, from
        // (3, 3) to (2, 1), which gives (-18.5, 13.5).
        Port(t, 0x210D, 8, 0);
        Port(t, 0x210E, 16, 0);
        t.Frames(2);
        TD td = Tiles(t, 0).Single();
        Assert.Equal(new Vector3(-18.5f, 13.5f, 0), td.centerPos);
        Assert.Equal(new Vector3(-1, -1, 1), td.scale);
    }

    [Fact]
    public void SpritesAreListedAndAccumulatedOncePerTile()
    {
        using TestScene t = Game();
        // Entries 0x81 and 0x82 are colours 1 and 2 of sprite palette 0.
        Cgram(t, 0x81, 0x001F);
        Cgram(t, 0x82, 0x03E0);
        Func<int, int, int>[] px = { (x, y) => 1, (x, y) => 1, (x, y) => 2, (x, y) => x };
        // The 4bpp tiles go to 1, 2, 17 and 18, the four parts of a 16x16 sprite on tile 1. Tiles
        // 1 and 2 are identical red tiles, 17 is green, and 18 holds value x in each row.
        for (int i = 0; i < 4; i++) Vram(t, (1 + i % 2 + i / 2 * 16) * 32, Tile(4, px[i]));
        // Clears 0x2101 and sets the OAM address to 0; then sprite 0 gets x 64, y 48, tile 1 and
        // attribute 0.
        W(t, 0x2101, 0x00, 0x00, 0x00);
        Port(t, 0x2104, 64, 48, 1, 0x00);
        // OAM word 0x100 is the high table; 0x02 sets sprite 0's size bit, so it uses the large
        // size and lists four tiles.
        W(t, 0x2102, 0x00, 0x01);
        Port(t, 0x2104, 0x02);
        W(t, 0x212C, 0x10);
        t.Frames(2);
        List<TD> live = Tiles(t, 4);
        Assert.Equal(4, live.Count);
        Assert.Equal(2, live.Count(d => d.tiles[0] == Red));
        Assert.Single(live, d => d.tiles[3] == Green && d.tiles[4] == Green);

        // Accumulation keeps one tile per CRC, frame after frame, until it is turned off.
        t.scene.ui.SetSpriteAcc(true);
        t.Frames(1);
        // Tiles 1 and 2 share a CRC, so one-per-CRC accumulation keeps 3 of the 4 tiles.
        Assert.Equal(3, Tiles(t, 4).Count);
        Vram(t, 0x20 * 32, Tile(4, (x, y) => y == 0 ? 2 : 0));
        W(t, 0x2102, 0x00, 0x00);
        // Sprite 0 now points at tile 0x20, which has a green top row, so a new CRC appears.
        Port(t, 0x2104, 64, 48, 0x20, 0x00);
        t.Frames(2);
        // Enabling it again keeps the accumulated tiles; only turning it off leaves the live
        // sprite tile alone.
        t.scene.ui.SetSpriteAcc(true);
        Assert.Equal(4, Tiles(t, 4).Count);
        t.scene.ui.SetSpriteAcc(false);
        Assert.Single(Tiles(t, 4));
    }

    [Fact]
    public void Mode7TilesDecodeWithTheirModArtAndMaterial()
    {
        using TestScene t = Game();
        Cgram(t, 5, 0x7C00);
        Cgram(t, 6, 0x001F);
        byte[] pixels = new byte[64];
        pixels[0] = 5;
        pixels[9] = 6;
        // With 0x2115 = 0, low-byte writes advance the address. Word 0x2040 of the mode 7 map gets
        // tile 1; that is row 64, column 64 of the 128-wide map.
        W(t, 0x2115, 0x00, 0x40, 0x20, 1);
        // Mode 7 tile pixels are high bytes, 64 per tile, so word 64 starts tile 1. pixels[9] is
        // its pixel (1, 1).
        W(t, 0x2115, 0x80, 64, 0);
        Port(t, 0x2119, pixels);
        // The tile's CRC is over its 64 pixel bytes, which keys the mod's UV art below.
        uint crc = new Crc32().ComputeChecksum(pixels);
        ModData md = Mod(t, Scene("G", true), Scene("S", false, Mat(2)));
        // This entry is keyed by the tile's CRC, which is why the mode 7 material gets
        // _HiResTexture below.
        md.tileUVModData[crc] = new ModData.TileUVModData { width = 1, height = 1, pixels = new float[4] };
        Use(t, md, "S");
        W(t, 0x2105, 0x07);
        W(t, 0x212C, 0x01);
        W(t, 0x2100, 0x0F);
        t.Frames(2);

        TD td = Tiles(t, 5).Single();
        Assert.Equal((new Vector3(-0.5f, -0.5f, 0), Col(0x7C00), Red, 129, crc), (td.centerPos, td.tiles[0], td.tiles[9], td.colIdx[0], td.crcValue));

        // Item1 holds the mode 7 materials, one per tile; index 1 is tile 1.
        Material m = t.scene.executor.snesRenderer.tileTextureGen.ProcessMode7Textures(false, false).Item1[1];
        Color32[] atlas = ((Texture2D)m.mainTexture).GetPixels32();
        // Pixel 0's index goes in the red channel and pixel 9's in the green channel of the next
        // atlas entry.
        Assert.Equal(new Color32(5, 0, 0, 0), atlas[2]);
        Assert.Equal(new Color32(0, 6, 0, 0), atlas[2 + 64]);
        Assert.Same(md.tileUVModData[crc].uvModTexture, m.GetTexture("_HiResTexture"));
        // The values come from scene S's Mat(2).
        Assert.Equal(new Vector4(2f, 0.2f, 3f, 0.1f), m.GetVector("_TextureValues"));

        // Tile 0's textures: its pixel (1, 0) shows, its pixel (0, 1) is clear.
        W(t, 0x2115, 0x80, 0, 0);
        // Tile 0 gets pixel 0 = 0 and pixel 1 = 5.
        Port(t, 0x2119, 0, 5);
        TileTextureGen gen = t.scene.executor.snesRenderer.tileTextureGen;
        gen.ProcessMode7Textures(false, false);
        Assert.All(new[] { gen.GetMode7Tile0(), gen.GetMode7Tile0Extbg() }, x => Assert.Equal((102f / 255f, 0f), (x.GetPixels()[1].a, x.GetPixels()[8].a)));
    }

    [Fact]
    public void PreviewShowsOneQuadPerTileAndRebuildsOnLayerLineModeAndRefresh()
    {
        using TestScene t = Game();
        MidFrameTileBase(t);
        TilePreviewCamera cam = t.scene.tilePreview;
        Func<PreviewCameraTile, Color> first = q => ((Texture2D)q.ren.material.mainTexture).GetPixels()[0];
        t.scene.modUIManager.ShowLayer(0);
        // Quads are built only when the layer is shown, from the line-128 tile data.
        Assert.Equal(2, cam.tiles.Count);
        PreviewCameraTile quad = cam.tiles.Single(p => p.transform.position == new Vector3(-17.5f, 12.5f, 0));
        Assert.True(quad.gameObject.activeSelf);
        Assert.Equal(Green, first(quad));
        Assert.Equal(new Vector3(-1.001f, -1.001f, 1.001f), quad.transform.localScale);

        // Capturing scanline 0 picks the registers before the HDMA switch, so tiles come from base
        // 0x2000 (red).
        cam.SetupCaptureScanline(0);
        cam.RefreshTiles();
        Assert.Equal(Red, first(cam.tiles[0]));
        // RefreshTiles reads VRAM again, so the tile now at 0x2010 shows green without a frame.
        Vram(t, 0x2010, Tile(2, (x, y) => 2));
        cam.RefreshTiles();
        Assert.Equal(Green, first(cam.tiles[0]));

        // The mod project's own tiles, 20 to a row.
        for (uint i = 0; i < 21; i++)
        {
            // Tile i gets red i / 20 and colour value i, so tile 20 is full red.
            PixelData[] px = Enumerable.Range(0, 64).Select(n => new PixelData { r = i / 20f, a = 1, colVal = (int)i }).ToArray();
            t.scene.ui.GetProjectData().tileEditSourceData[100 + i] = new ModProjectData.TileEditSource { crcValue = 100 + i, pixelData = px };
        }
        Material old = cam.tiles[0].ren.material;
        t.scene.modUIManager.ShowLayer(6);
        t.Frames(1);
        // Changing layers destroys the old quads' materials; the Unity object then compares equal
        // to null.
        Assert.True(old == null && old.mainTexture == null);
        // Twenty tiles fill the first row, so tile 20 starts a second row at (-10.5, 8.5).
        Assert.Equal(21, cam.tileBase.GetComponentsInChildren<PreviewCameraTile>(true).Length);
        PreviewCameraTile last = cam.tiles[20];
        Assert.Equal((new Vector3(-10.5f, 8.5f, 0), new Color(1, 0, 0, 1), 20, 120u), (last.transform.position, first(last), last.tileData.tilesInt[0], last.tileData.crcValue));
    }

    // Clicks the preview over a picture of one colour.
    static void Pick(TestScene t, Color c)
    {
        // The whole main-screen texture is filled with one colour, so any point clicked reads it.
        RenderTexture.active = t.scene.menu.GetMainScreenRenderTexture();
        GL.Clear(false, true, c);
        RenderTexture.active = null;
        t.scene.preview.OnPointerClick(new PointerEventData(null) { position = t.scene.preview.transform.position });
    }

    static ColorWidget[] Swatches(ColorPickerWidget p) => p.GetComponentsInChildren<ColorWidget>(false);

    [Fact]
    public void PickingAColourAddsItOnceClickingItRemovesItAndOnePickerPicksAtATime()
    {
        using TestScene t = Game();
        Cgram(t, 2, 0x03E0);
        Cgram(t, 3, 0x001F);
        t.Frames(2);
        ModData.MaterialData mat = new ModData.MaterialData();
        t.scene.materialEditor.EditMaterial(mat);
        ColorPickerWidget[] pickers = t.scene.materialEditor.colorPickers;
        pickers[0].OnClickedColorPick();
        // A near green of 0.9 is read back as the palette's 0x03E0 and added, marking the mod
        // dirty.
        Pick(t, new Color(0, 0.9f, 0));
        Assert.Equal(new List<int> { 0x03E0 }, mat.colorLists[0]);
        Assert.True(t.scene.modUIManager.dirty);
        Assert.Equal(Green, Swatches(pickers[0]).Single().image.color);
        t.scene.modUIManager.dirty = false;
        // Picking a colour already in the list neither adds it again nor sets dirty.
        Pick(t, new Color(0, 1, 0));
        Assert.Single(mat.colorLists[0]);
        Assert.False(t.scene.modUIManager.dirty);

        // The swatch removes its colour at once; a frame must run before the widget is gone.
        Swatches(pickers[0]).Single().Clicked();
        t.Frames(1);
        Assert.Empty(mat.colorLists[0]);
        Assert.Empty(Swatches(pickers[0]));
        Assert.True(t.scene.modUIManager.dirty);

        pickers[0].OnClickedColorPick();
        // Opening a second picker makes it the only one that picks, so list 0 stays empty.
        pickers[1].OnClickedColorPick();
        Pick(t, new Color(1, 0, 0));
        Assert.Empty(mat.colorLists[0]);
        Assert.Equal(new List<int> { 0x001F }, mat.colorLists[1]);
        // Clicking the open picker again closes it; reopening the editor also closes any open
        // picker.
        pickers[1].OnClickedColorPick();
        Assert.Null(t.scene.preview.curPicker);
        pickers[0].OnClickedColorPick();
        t.scene.materialEditor.EditMaterial(mat);
        Assert.Null(t.scene.preview.curPicker);
    }

    [Fact]
    public void TexturePickerListsMarksPreviewsAndHandsBackTheChoice()
    {
        using TestScene t = Game();
        // The scene's own maps: one blank normal map and one blank texture map.
        ModData.MaterialData mat = new ModData.MaterialData { textureMapName = "BlankTextureMap" };
        t.scene.materialEditor.EditMaterial(mat);
        t.scene.materialEditor.OpenTexturePicker(true);
        TexturePickerOverlay overlay = t.scene.texturePicker;
        Assert.Contains(overlay.gameObject, t.scene.menu.overlays);
        Func<TexturePickerWidget[]> entries = () => overlay.GetComponentsInChildren<TexturePickerWidget>(false);
        // Only normal maps are listed, and none is marked, since the material has no normal map
        // name.
        Assert.Equal(new[] { "BlankNormalMap False" }, entries().Select(e => e.text.text + " " + e.selected.activeSelf));
        Assert.Equal(Color.black, overlay.previewTexture.color);
        entries()[0].OnPointerEnter(null);
        // Hovering shows that map in the preview at white; it stays black until then.
        Assert.Equal((t.scene.ui.normalMaps[0], Color.white), (overlay.previewTexture.texture, overlay.previewTexture.color));
        entries()[0].OnPointerClick(null);
        // Clicking stores the name, closes the picker and marks the mod dirty.
        Assert.Equal(("BlankNormalMap", false, true), (mat.normalMapName, overlay.gameObject.activeSelf, t.scene.modUIManager.dirty));

        t.scene.materialEditor.OpenTexturePicker(false);
        t.Frames(1);
        // Texture maps are listed for false, and the one named in the material is marked.
        Assert.Equal(new[] { "BlankTextureMap True" }, entries().Select(e => e.text.text + " " + e.selected.activeSelf));
    }

    [Fact]
    public void LayerDepthsAndScalesAreStoredClampedInTheEditedScene()
    {
        using TestScene t = Game();
        ModData.SceneData s = Scene("S", false);
        s.sceneInfo = new ModData.SceneInfo { zPositions = new List<float> { 1, 2 }, zScales = new List<float> { 1.5f }, zNeutralPos = 3, neutralZScale = true };
        Mod(t, Scene("G", true), s);
        t.scene.ui.SetCurrentScene("S");
        UIZPositionOverlay z = t.scene.zOverlay;
        z.gameObject.SetActive(true);
        // Fields past the lists' ends show 0 for depths and 1 for scales.
        Assert.Equal(new[] { "1", "2", "0", "1.5", "1" }, z.inputs.Take(3).Concat(z.scales.Take(2)).Select(i => i.text));
        t.Frames(1);
        Assert.True(z.toggles[3].isOn && z.neutralZ.isOn);

        t.scene.modUIManager.dirty = false;
        Action<TMPro.TMP_InputField, string, Action<TMPro.TMP_InputField>> type = (f, text, handler) => { f.text = text; handler(f); };
        // A depth of 150 is clamped to 100, and the gap at index 2 is filled with 0. Text that
        // does not parse changes nothing.
        type(z.inputs[3], "150", z.UpdatedInput);
        type(z.inputs[1], "deep", z.UpdatedInput);
        Assert.Equal(new List<float> { 1, 2, 0, 100 }, s.sceneInfo.zPositions);
        Assert.True(t.scene.modUIManager.dirty);
        // Scales are clamped to 0 to 10; -4 becomes 0 and 12 becomes 10, and the gap at index 1 is
        // filled with 1.
        type(z.scales[2], "-4", z.UpdatedInputScale);
        type(z.scales[3], "12", z.UpdatedInputScale);
        Assert.Equal(new List<float> { 1.5f, 1, 0, 10 }, s.sceneInfo.zScales);
        // A layer's toggle makes it the neutral layer; clearing the neutral toggle clears
        // neutralZScale.
        z.UpdatedToggle(z.toggles[2]);
        z.neutralZ.isOn = false;
        z.UpdateNeutralZToggle();
        Assert.Equal((2, false), (s.sceneInfo.zNeutralPos, s.sceneInfo.neutralZScale));

        // Scales follow the depth from the neutral layer: scale 2 sits at depth 0.
        t.scene.modUIManager.dirty = false;
        z.AutoCalculateScales();
        List<float> sc = s.sceneInfo.zScales;
        Assert.True(t.scene.modUIManager.dirty);
        // The fit grows the lists to 13 depths and 14 scales and writes the new scales back into
        // the fields.
        Assert.Equal((13, 14), (s.sceneInfo.zPositions.Count, sc.Count));
        Assert.Equal(1.0268, sc[2], 3);
        Assert.True(sc[0] > sc[2] && sc[4] < sc[3]);
        Assert.Equal(sc[4].ToString(), z.scales[4].text);
        // Layers in front deeper than the fit reaches take the largest scale.
        type(z.inputs[0], "10", z.UpdatedInput);
        z.AutoCalculateScales();
        // Layer 0 at depth 10 gets 10, the top of the scale range.
        Assert.Equal(new[] { 10f, 1.1614f, 1.0268f }, sc.Take(3).Select(f => (float)Math.Round(f, 4)));
    }

    [Fact]
    public void EnhancementModeSwitchesAndTileEditorSwatches()
    {
        using TestScene t = Game();
        // With no scene detected, the global scene is the one edited.
        ModData.SceneData g = Scene("G", true);
        Mod(t, g);
        t.scene.sceneConfig.gameObject.SetActive(true);
        EnhancementModeWidget[] w = t.scene.sceneConfig.modeWidgets;
        // The border sprite marks the current mode; mode 0 starts as set.
        Assert.Equal(new[] { w[0].set, w[1].noset }, w.Select(m => m.border.sprite));
        w[1].Clicked();
        Assert.Equal(ModData.EnhancementMode.Perspective, g.sceneInfo.enhancementMode);
        Assert.Equal(new[] { w[0].noset, w[1].set }, w.Select(m => m.border.sprite));
        Assert.True(t.scene.modUIManager.dirty);

        EditorColorWidget[] swatches = t.scene.tileEditor.colorWidgets;
        swatches[2].ButtonClicked();
        swatches[0].ButtonClicked();
        // Swatch selection is exclusive: the last one clicked is the only one marked.
        Assert.Equal(new[] { true, false, false, false }, swatches.Select(s => s.selected.activeSelf));
    }

    [Fact]
    public void TileMaterialsComeFromTheModSceneOrTheGlobalScene()
    {
        using TestScene t = Game();
        Cgram(t, 1, 0x001F);
        // Three different 4bpp tiles, hence three CRCs, placed at tiles 1, 2 and 3 of BG1 in mode
        // 1.
        byte[][] tiles = { Tile(4, (x, y) => 1), Tile(4, (x, y) => x & 1), Tile(4, (x, y) => y & 1) };
        uint[] crc = tiles.Select(b => new Crc32().ComputeChecksum(b)).ToArray();
        for (int i = 0; i < 3; i++) Vram(t, 0x2020 + i * 32, tiles[i]);
        Bg1(t, 1, 3, 2, 1, 4, 2, 2, 5, 2, 3);
        // Tile 0 is excluded from the scene's material; tile 1 has a global high-priority one.
        ModData md = Mod(t, Scene("G", true, Mat(5, hi: true, only: crc[1]), Mat(1)), Scene("S", false, Mat(2, not: crc[0], normal: "BlankNormalMap")), Scene("T", false, Mat(3)));
        md.tileUVModData[crc[2]] = new ModData.TileUVModData { width = 1, height = 1, pixels = new float[4] };
        Use(t, md, "S");
        t.Frames(2);

        TileTextureGen gen = t.scene.executor.snesRenderer.tileTextureGen;
        Func<int, Material> mat = i =>
        {
            var tex = gen.Get4bppTexture(0x2020 + i * 32);
            return gen.GetTileMaterial(tex.Item1, 3, 0, tex.Item4);
        };
        // Tile 0 is excluded from S and falls back to the global Mat(1). Tile 1's global
        // high-priority Mat(5) wins over S. Tile 2 takes S's Mat(2).
        Assert.Equal(new[] { new Vector4(1f, 0.1f, 2f, 0.05f), new Vector4(5f, 0.5f, 6f, 0.25f), new Vector4(2f, 0.2f, 3f, 0.1f) }, new[] { 0, 1, 2 }.Select(i => mat(i).GetVector("_TextureValues")));
        // A material with no normal map gets the renderer's neutral normal map.
        Assert.Same(t.scene.executor.snesRenderer.normalMapNeutral, mat(0).GetTexture("_NormalMap1"));
        Assert.Equal((t.scene.ui.normalMaps[0], 2220), (mat(2).GetTexture("_NormalMap1"), mat(2).renderQueue));
        // Item2 is the UV art only for the tile whose CRC has it (crc[2] at 0x2060).
        Assert.Same(md.tileUVModData[crc[2]].uvModTexture, gen.Get4bppTexture(0x2060).Item2);
        Assert.NotSame(md.tileUVModData[crc[2]].uvModTexture, gen.Get4bppTexture(0x2040).Item2);

        // A scene change reapplies the cached materials.
        Material cached = mat(2);
        Use(t, md, "T");
        Assert.Same(cached, mat(2));
        Assert.Equal(new Vector4(3f, 0.3f, 4f, 0.15f), cached.GetVector("_TextureValues"));
        Texture2D pal = gen.GetPalTexture();
        Use(t, md, "S");
        t.Frames(1);
        // A scene change destroys the palette texture, and the next frame builds a new one.
        Assert.True(pal == null && gen.GetPalTexture() != null);
    }

    [Fact]
    public void TheEditMenuShowsALayersTilesInThePreviewWhoseControlsWorkUntilEscape()
    {
        using TestScene t = ModTests.GameWithMod();
        MidFrameTileBase(t);
        // Sprite 0 on 4bpp tile 1 (byte 0x20) gives the sprite layer one tile.
        Vram(t, 0x20, Tile(4, (x, y) => 1));
        W(t, 0x2101, 0x00, 0x00, 0x00);
        Port(t, 0x2104, 64, 48, 1, 0x00);
        t.Frames(2);
        ModTests.EditEntry(t, 2);
        TilePreviewCamera cam = t.scene.tilePreview;
        Assert.True(cam.gameObject.activeSelf && !t.scene.menu.mainCamera.gameObject.activeSelf);
        Assert.Equal(Green, ((Texture2D)cam.tiles.Single(p => p.transform.position == new Vector3(-17.5f, 12.5f, 0)).ren.material.mainTexture).GetPixels()[0]);
        // Line capture selects an early scanline, before the HDMA switch, so the tile is red.
        t.scene.previewLines[0].isOn = true;
        cam.RefreshTiles();
        Assert.Equal(Red, cam.tiles[0].tileData.tiles[0]);
        t.scene.previewLayers[1].isOn = true;
        Assert.Empty(cam.tiles);
        t.scene.previewLayers[4].isOn = true;
        Assert.Single(cam.tiles);
        // No frame has run since accumulation was turned on, so nothing is gathered yet.
        t.scene.spriteAcc.isOn = true;
        cam.RefreshTiles();
        Assert.Empty(cam.tiles);
        MenuTests.Press(t, KeyCode.Escape);
        // Escape hides the preview, gives the main camera back and returns to the menu with no
        // overlay left.
        Assert.True(!cam.gameObject.activeSelf && t.scene.menu.mainCamera.gameObject.activeSelf && t.scene.menu.gameObject.activeSelf);
        Assert.Empty(t.scene.menu.overlays);
    }

    // The mod's detected scene has a material; the loaded copy is the one edited.
    static TestScene GameWithMaterial()
    {
        ModData mod = ModTests.MakeMod();
        // Scene 2 is the one the mod detects, and it gets one blank material.
        mod.sceneData[2].materials = new List<ModData.MaterialData> { new ModData.MaterialData() };
        return ModTests.GameWithMod(mod);
    }

    static ModData.MaterialData LoadedMaterial(TestScene t) => t.scene.executor.modData.sceneData[2].materials[0];

    [Fact]
    public void TheEditMenuOpensTheMaterialEditorOnTheScenesMaterialToPickAColour()
    {
        using TestScene t = GameWithMaterial();
        Cgram(t, 2, 0x03E0);
        ModTests.EditEntry(t, 6);
        t.scene.materialEditor.colorPickers[0].OnClickedColorPick();
        Pick(t, new Color(0, 0.9f, 0));
        // The colour lands in the executor's loaded material.
        Assert.Equal(new List<int> { 0x03E0 }, LoadedMaterial(t).colorLists[0]);
        MenuTests.Press(t, KeyCode.Escape);
        Assert.True(!t.scene.materialEditor.gameObject.activeSelf && t.scene.menu.gameObject.activeSelf);
        Assert.Empty(t.scene.menu.overlays);
    }

    [Fact]
    public void TheMaterialEditorsMapControlsChooseATextureAndThePickerClosesWithTheEditor()
    {
        using TestScene t = GameWithMaterial();
        ModTests.EditEntry(t, 6);
        t.scene.materialEditor.OpenTexturePicker(true);
        t.scene.texturePicker.GetComponentsInChildren<TexturePickerWidget>(false).Single().OnPointerClick(null);
        Assert.Equal(("BlankNormalMap", false), (LoadedMaterial(t).normalMapName, t.scene.texturePicker.gameObject.activeSelf));
        t.scene.materialEditor.OpenTexturePicker(false);
        MenuTests.Press(t, KeyCode.Escape);
        Assert.True(!t.scene.materialEditor.gameObject.activeSelf && !t.scene.texturePicker.gameObject.activeSelf && t.scene.menu.gameObject.activeSelf);
        Assert.Empty(t.scene.menu.overlays);
    }

    [Fact]
    public void TheEditMenuOpensLayerDepthsSceneConfigAndTheTileEditorOnTheLoadedModsScene()
    {
        using TestScene t = ModTests.GameWithMod();
        // The depth overlay edits scene 2's sceneInfo in the executor's mod data.
        ModData.SceneInfo boss = t.scene.executor.modData.sceneData[2].sceneInfo;
        ModTests.EditEntry(t, 3);
        UIZPositionOverlay z = t.scene.zOverlay;
        Assert.Equal("0", z.inputs[1].text);
        z.inputs[1].text = "40";
        z.UpdatedInput(z.inputs[1]);
        Assert.Equal(new List<float> { 0, 40 }, boss.zPositions);
        // Escape returns to the edit menu; Down and Return open the next entry, scene config, and
        // the same keys then reach the tile editor.
        MenuTests.Press(t, KeyCode.Escape, KeyCode.DownArrow, KeyCode.Return);
        t.scene.sceneConfig.modeWidgets[1].Clicked();
        Assert.Equal(ModData.EnhancementMode.Perspective, boss.enhancementMode);
        MenuTests.Press(t, KeyCode.Escape, KeyCode.DownArrow, KeyCode.Return);
        t.scene.tileEditor.colorWidgets[1].ButtonClicked();
        Assert.True(t.scene.tileEditor.colorWidgets[1].selected.activeSelf);
        MenuTests.Press(t, KeyCode.Escape);
        Assert.True(!z.gameObject.activeSelf && !t.scene.sceneConfig.gameObject.activeSelf && !t.scene.tileEditor.gameObject.activeSelf && t.scene.menu.gameObject.activeSelf);
        Assert.Empty(t.scene.menu.overlays);
    }
}
