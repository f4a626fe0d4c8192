/*
 * Tests mod loading, scene detection and audio sample replacement by driving a full TestScene.
 * Helpers build a ModData and serialize it with BinaryFormatter, which is why the SYSLIB0011
 * obsolete warning is disabled. They write it into a Resources folder and register it under the
 * CRC of the padded game title, so loading a ROM with that title loads the mod. Audio tests key
 * voices on by writing sound RAM and DSP registers directly, then read the voice back from a fresh
 * DSP save state. Capture and replacement data are read from MainMenuManager.Instance, so each
 * scene must capture before Captured or Replacements are called.
 */
#pragma warning disable SYSLIB0011
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using Unity.Mathematics;
using UnityEngine;
using Xunit;
using static ModData;

public class ModTests
{
    /// <summary>
    /// WithMod registers this title's CRC and every image loaded with the mod is built with it, so
    /// the two must stay equal for the mod to be found.
    /// </summary>
    const string Title = "MOD TEST GAME";
    // Two BRR blocks (range 12, filter 0): samples 1..7,0 (x4096) then silence, ending the sample.
    static readonly byte[] Sample = { 0xC0, 0x12, 0x34, 0x56, 0x70, 0, 0, 0, 0, 0xC1, 0, 0, 0, 0, 0, 0, 0, 0 };

    /// <summary>
    /// Crc32 gives the values that the scenes' palette detection lists compare against.
    /// </summary>
    static uint Crc(byte[] b) => new Crc32().ComputeChecksum(b);
    /// <summary>
    /// 32 bytes are one palette of 16 two-byte colours, all zero, as CGRAM holds after power-on.
    /// </summary>
    static readonly uint ZeroPalette = Crc(new byte[32]);
    /// <summary>
    /// Colour 0 is 0x7FFF stored low byte first, the two bytes WriteWhiteColour0 sends through the
    /// CGRAM data port; the other 15 colours stay zero.
    /// </summary>
    static readonly uint WhitePalette = Crc(new byte[] { 0xFF, 0x7F }.Concat(new byte[30]).ToArray());

    // A mod with a global scene (overclock 1.5), a scene detected once palette 0 starts with white,
    // and one detected by its second palette list (the all-zero palettes after power-on) with wide borders.
    internal static ModData MakeMod()
    {
        ModData mod = new ModData();
        // The tests expect this scene's overclock ratio as the executor's clockSpeedRatio after
        // load, whichever scene is detected.
        mod.sceneData.Add(new SceneData { sceneName = "Global", globalMaterialScene = true, sceneInfo = new SceneInfo { overclockRatio = 1.5f } });
        // This single CRC list holds both the zero and the white palette CRCs; the tests see this
        // scene current only after colour 0 is written white.
        mod.sceneData.Add(new SceneData { sceneName = "Other", palDetectCRCValues = new List<List<uint>> { new List<uint> { ZeroPalette, WhitePalette } } });
        // The first list's 0x1234 matches nothing written here, but the second list matches the
        // power-on palettes, so this scene is current right after load. The tests expect a border
        // fade of 0.75 while it is current, that is 1 − 0.25.
        mod.sceneData.Add(new SceneData { sceneName = "Boss", palDetectCRCValues = new List<List<uint>> { new List<uint> { 0x1234 }, new List<uint> { ZeroPalette } },
            wideScreenLengths = new List<int> { 0, 10 }, wideScreenFadeOut = 0.25f });
        // The four floats are one RGBA pixel; its red 0.5 is read back from the built texture
        // after load.
        mod.tileUVModData.Add(7, new TileUVModData { width = 1, height = 1, pixels = new float[] { 0.5f, 0, 0, 1 } });
        // Vertices are flat x, y, z triples, so vertex 1 is (1, 0, 0), the value checked once the
        // mesh is built.
        mod.tile3DModData.Add(9, new Tile3DModData { vertices = new float[] { 0, 0, 0, 1, 0, 0, 0, 1, 0 }, normals = new float[9], uv = new float[6], triangles = new[] { 0, 1, 2 } });
        return mod;
    }

    // A scene whose Resources hold the mod file and whose mod list names it by the title's CRC.
    static TestScene WithMod(ModData mod)
    {
        TestScene t = new TestScene();
        // The folder lives under the scene's own folder, so it goes away with the scene.
        string res = Directory.CreateDirectory(Path.Combine(t.folder, "res")).FullName;
        using (FileStream f = File.Create(Path.Combine(res, "TestMod.bytes")))
        {
            // The file name without ".bytes" must equal the resourceName registered below.
            new BinaryFormatter().Serialize(f, mod);
        }
        // A static setting, so it stays pointed at this folder for later scenes until set again.
        EngineRunner.ResourcesFolder = res;
        // The title is padded to 21 characters, the header's title length, before hashing; the
        // unpadded string would give another CRC and no match.
        uint crc = Crc(System.Text.Encoding.UTF8.GetBytes(Title.PadRight(21)));
        // The real CRC is second after a 1, so the lookup has to search the whole list rather than
        // its first entry.
        t.scene.executor.modLoadData.modInfo.Add(new ModLoadData.ModInfo { titleCRC = new List<uint> { 1, crc }, resourceName = "TestMod" });
        return t;
    }

    // A game with the mod, started by keys: the welcome dialog closed, the ROM loaded.
    internal static TestScene GameWithMod(ModData mod = null)
    {
        TestScene t = WithMod(mod ?? MakeMod());
        // One frame lets the startup welcome dialog appear so the Escape below can close it.
        t.Frames(1);
        MenuTests.Press(t, KeyCode.Escape);
        t.LoadRom(Roms.Image(title: Title));
        return t;
    }

    // From the game: the menu, the Edit menu (two to the right of Game, where the bar starts), and
    // its entry n chosen.
    internal static void EditEntry(TestScene t, int n, bool barAtEdit = false)
    {
        MenuTests.Press(t, KeyCode.Escape);
        // Frames are run so the menu can open before the key presses are sent.
        t.Frames(8);
        // The Right presses are skipped when the bar is already on Edit; eight Up presses precede
        // the n Down presses, which count from the entry list's top.
        MenuTests.Press(t, (barAtEdit ? new KeyCode[0] : new[] { KeyCode.RightArrow, KeyCode.RightArrow })
            .Concat(Enumerable.Repeat(KeyCode.UpArrow, 8)).Concat(Enumerable.Repeat(KeyCode.DownArrow, n)).Append(KeyCode.Return).ToArray());
    }

    // Keys a voice on as the sound program does: sample directory, sample in sound RAM, voice registers.
    static DSPAudio.VoiceState KeyOn(TestScene t, int voice, int pitch, byte adsr = 0x8F, byte[] sample = null)
    {
        DSPAudio dsp = t.scene.executor.DSPAudioCore;
        byte[] ram = t.scene.executor.CPUCoreSPC700.GetSPC700Memory();
        // DIR register 0x5D = 0x02 puts the sample directory at 0x200; entry 0 gives start and
        // loop address 0x1000, little-endian.
        new byte[] { 0x00, 0x10, 0x00, 0x10 }.CopyTo(ram, 0x200);
        (sample ?? Sample).CopyTo(ram, 0x1000);
        dsp.WriteRegister(0x5D, 0x02);
        // Voice registers x2..x5 are pitch low, pitch high, source number and ADSR1; for voice 1
        // they are 0x12..0x15.
        int[] regs = { pitch & 0xFF, pitch >> 8, 0, adsr }; // pitch, sample number 0, ADSR1
        for (int i = 0; i < 4; i++)
        {
            dsp.WriteRegister(voice * 16 + 2 + i, (byte)regs[i]);
        }
        // KON (0x4C) keys on only the voice whose bit is set; this is when capture and replacement
        // are checked.
        dsp.WriteRegister(0x4C, (byte)(1 << voice));
        DSPAudio.SaveStateData s = new DSPAudio.SaveStateData();
        // Init prepares the structure before SaveData fills it; the returned voice carries
        // mod_state and the replacement wave.
        s.Init();
        dsp.SaveData(s);
        return s.voices[voice];
    }

    // The loaded mod with materials: the global scene's for BG1 tiles, each other scene's for BG2 tiles.
    static TestScene WithMaterials()
    {
        ModData mod = MakeMod();
        for (int i = 0; i < 3; i++)
            mod.sceneData[i].materials = new List<MaterialData> { new MaterialData { filtBG1 = i == 0, filtBG2 = i > 0, normalMapScale = i + 1 } };
        TestScene t = WithMod(mod);
        // No frame runs after the load, so the scene detected at load decides the materials.
        t.LoadRom(Roms.Image(title: Title));
        t.scene.executor.CoreMemoryMap.WriteMem(0x2118, 1);
        return t;
    }

    // The normal map scales of the materials on BG1 and BG2 of tile 0, one dot written through the VRAM port.
    static (float, float) TileScales(TestScene t)
    {
        TileTextureGen gen = t.scene.executor.snesRenderer.tileTextureGen;
        var tex = gen.Get4bppTexture(0);
        // The x component of _TextureValues carries the material's normalMapScale; right after
        // load it is (1, 3): Global on BG1, Boss on BG2.
        return (gen.GetTileMaterial(tex.Item1, 3, 0, tex.Item4).GetVector("_TextureValues").x, gen.GetTileMaterial(tex.Item1, 2, 1, tex.Item4).GetVector("_TextureValues").x);
    }

    // Makes "Other" detectable, as the game writes colour 0 through the CGRAM ports.
    static void WriteWhiteColour0(TestScene t)
    {
        MainMemoryMap map = t.scene.executor.CoreMemoryMap;
        // CGADD 0x2121 = 0 selects colour 0; the two data writes are low byte then high byte.
        map.WriteMem(0x2121, 0);
        map.WriteMem(0x2122, 0xFF);
        map.WriteMem(0x2122, 0x7F);
    }

    /// <summary>
    /// Single throws unless exactly one sample has been captured; the key is the sample's hash.
    /// </summary>
    static (uint2, AudioSourceData) Captured() => MainMenuManager.Instance.modProject.audioSources.Select(p => (p.Key, p.Value)).Single();

    /// <summary>
    /// After OpenAudioReplace on a fresh capture this list holds one replacement, which the overlay
    /// tests use as index 0.
    /// </summary>
    static List<AudioReplace> Replacements() => MainMenuManager.Instance.modData.audioReplaceData[Captured().Item1].data;

    /// <summary>
    /// Rows are returned in scroll view order, matching the replacement list's order.
    /// </summary>
    static List<AudioReplaceEntry> Entries(TestScene t) => t.scene.audioOverlay.scrollViewControls.entries.Select(e => e.GetComponent<AudioReplaceEntry>()).ToList();

    // Loads a game without a mod, captures the sample once and opens the overlay on it.
    static TestScene OverlayOnCapturedSample()
    {
        TestScene t = new TestScene();
        t.LoadRom(Roms.Image(title: Title));
        // Capture must be on before the key-on or the sample is not recorded.
        t.scene.modAudioManager.ToggleAudioCapture();
        KeyOn(t, 0, 0x1000);
        t.scene.modAudioManager.OpenAudioReplace(Captured().Item1);
        return t;
    }

    [Fact]
    public void ModForTheTitleCrcIsStarredLoadedDetectedAndRestoredFromAState()
    {
        using (TestScene t = WithMod(MakeMod()))
        {
            // One frame lets startup finish before the overlay is opened.
            t.Frames(1);
            string rom = Roms.Write(Directory.CreateDirectory(Path.Combine(t.folder, "roms")).FullName, "game.sfc", Roms.Image(title: Title));
            Roms.Write(Path.GetDirectoryName(rom), "other.sfc", Roms.Image(title: "PLAIN GAME"));
            t.scene.menu.mainMenuSettings.loadPath = Path.GetDirectoryName(rom);
            t.scene.loadOverlay.gameObject.SetActive(true);
            t.Frames(1);
            // Only file rows ending in ".sfc" are kept, leaving the two ROMs.
            LoadGameEntry[] listed = t.scene.loadOverlay.GetComponentsInChildren<LoadGameEntry>().Where(e => e.gameObject.activeSelf && e.GetFilenameWithPath().EndsWith(".sfc")).ToArray();
            Assert.Equal(2, listed.Length);
            // Only the ROM whose title CRC is in the mod list shows the star.
            Assert.All(listed, e => Assert.Equal(e.GetFilename() == "game", e.starred.sprite == e.starOn));

            t.scene.menu.LoadGame(rom);
            t.Frames(1);
            ModData mod = t.scene.executor.modData;
            // Compared to two places because the texture stores the value at reduced precision.
            Assert.Equal(0.5f, mod.tileUVModData[7].uvModTexture.GetPixels()[0].r, 2);
            Assert.Equal(new Vector3(1, 0, 0), mod.tile3DModData[9].meshData.vertices[1]);
            // Boss is detected from the power-on palettes without any frame of play.
            Assert.Equal("Boss", t.scene.ui.GetCurSceneData().sceneName);
            Assert.Equal(1.5f, t.scene.executor.clockSpeedRatio);

            // A save state renders the main camera (its blit fades the borders) and keeps the scene's name.
            t.scene.ui.SaveState();
            Assert.Equal(0.75f, t.scene.menu.mainCamera.GetComponent<MainScreenBlit>().blitMaterial.GetFloat("_WideScreenFade"), 3);
            // The scene is changed only to show LoadState brings back the saved one, the same
            // SceneData object.
            t.scene.ui.SetCurrentScene("Other");
            t.scene.ui.LoadState();
            Assert.Same(mod.sceneData[2], t.scene.ui.GetCurSceneData());
        }
    }

    [Fact]
    public void APaletteWrittenDuringPlaySwitchesTheSceneItsBordersAndAudioFiltersWithinAFrame()
    {
        using (TestScene t = WithMod(MakeMod()))
        {
            t.LoadRom(Roms.Image(title: Title));
            // Capturing first gives Captured a hash to key the replacement by.
            t.scene.modAudioManager.ToggleAudioCapture();
            KeyOn(t, 0, 0x1000);
            AudioReplace r = new AudioReplace();
            r.InitDefault();
            r.sceneFilters.Add("Boss");
            t.scene.executor.modData.audioReplaceData.Add(Captured().Item1, new AudioReplaceData { data = new List<AudioReplace> { r } });
            // With Boss current the scene filter matches, so the key-on is modified.
            Assert.Equal(DSPAudio.VoiceModState.Modify, KeyOn(t, 0, 0x1000).mod_state);

            WriteWhiteColour0(t);
            // A single frame after the CGRAM write is enough for the switch to Other.
            t.Frames(1);
            Assert.Equal("Other", t.scene.ui.GetCurSceneData().sceneName);
            t.scene.menu.mainCamera.Render();
            // Other has no wide borders, so the fade is 1 instead of Boss's 0.75.
            Assert.Equal(1f, t.scene.menu.mainCamera.GetComponent<MainScreenBlit>().blitMaterial.GetFloat("_WideScreenFade"));
            // The replacement's scene filter names only Boss, so under Other it no longer applies.
            Assert.Equal(DSPAudio.VoiceModState.None, KeyOn(t, 0, 0x1000).mod_state);
        }
    }

    [Fact]
    public void TileMaterialsCarryTheDetectedScenesAndTheGlobalScenesValuesAtLoadAndInPlay()
    {
        using (TestScene t = WithMaterials())
        {
            Assert.Equal((1f, 3f), TileScales(t));
            WriteWhiteColour0(t);
            t.Frames(1);
            // Only BG2 follows the detected scene: Boss's 3 becomes Other's 2 while BG1 keeps the
            // global 1.
            Assert.Equal((1f, 2f), TileScales(t));
        }
    }

    [Fact]
    public void ASaveStateWithAnotherSceneGivesTheTilesThatScenesMaterials()
    {
        using (TestScene t = WithMaterials())
        {
            t.scene.ui.SetCurrentScene("Other");
            t.scene.ui.SaveState();
            t.scene.ui.SetCurrentScene("Boss");
            // Loading the state restores Other over the current Boss, and the tiles take its scale
            // 2.
            t.scene.ui.LoadState();
            Assert.Equal((1f, 2f), TileScales(t));
        }
    }

    [Fact]
    public void GameSettingsSwitchOffOverclockAndBorderFade()
    {
        using (TestScene t = WithMod(MakeMod()))
        {
            t.LoadRom(Roms.Image(title: Title));
            // The settings take effect on the next frame, not at once.
            t.scene.menu.GetGameSettings().disEnhanceOC = t.scene.menu.GetGameSettings().disEnhanceBorder = true;
            t.Frames(1);
            Assert.Equal(1.0f, t.scene.executor.clockSpeedRatio);
            t.scene.menu.mainCamera.Render();
            Assert.Equal(1f, t.scene.menu.mainCamera.GetComponent<MainScreenBlit>().blitMaterial.GetFloat("_WideScreenFade"));
        }
    }

    [Fact]
    public void CaptureRecordsEachSampleOnceWithItsValuesAndAMutedSourceMutesTheVoice()
    {
        using (TestScene t = new TestScene())
        {
            t.LoadRom(Roms.Image(title: Title));
            // Keyed on before capture is on: nothing is recorded and no mod project exists yet.
            KeyOn(t, 0, 0x1000);
            Assert.Null(MainMenuManager.Instance.modProject);
            t.scene.modAudioManager.ToggleAudioCapture();
            KeyOn(t, 0, 0x1000);
            KeyOn(t, 1, 0x0800, 0x9A);
            // Three key-ons of one sample give one source: pitches kept once each in first-seen
            // order, 3 plays, lowest 0x0800 and highest 0x1000, ADSR1 values 0x8F and 0x9A.
            KeyOn(t, 2, 0x1000);
            AudioSourceData src = Captured().Item2;
            Assert.Equal(Sample, src.brrData);
            Assert.Equal(new[] { 0x1000, 0x0800 }, src.pitchesPlayed);
            Assert.Equal((3, 0x0800, 0x1000), (src.numPlayed, src.lowestPitch, src.highestPitch));
            Assert.Equal(new[] { 0x8F, 0x9A }, src.adsr1);
            // Every key-on here runs from the same SPC700 state, so one PC and one SP value are
            // recorded.
            Assert.Equal((0xFFC0, 0xEF), (Assert.Single(src.spcPCValues), Assert.Single(src.spcSPValues)));
            src.muted = true;
            Assert.Equal(DSPAudio.VoiceModState.Mute, KeyOn(t, 3, 0x1000).mod_state);
            // A sample of 1001 blocks is captured whole.
            byte[] longSample = new byte[1001 * 9];
            // Only the last of the 1001 nine-byte blocks has the end bit (header 0xC1); the rest
            // use 0xC0.
            for (int i = 0; i < 1001; i++) longSample[i * 9] = (byte)(i == 1000 ? 0xC1 : 0xC0);
            KeyOn(t, 4, 0x1000, 0x8F, longSample);
            Assert.Equal(longSample, MainMenuManager.Instance.modProject.audioSources.Values.Last().brrData);
            t.scene.modAudioManager.ToggleAudioCapture();
            KeyOn(t, 0, 0x1000);
            // The muted key-on made 4; after capture is off the last key-on leaves the count at 4.
            Assert.Equal(4, src.numPlayed);
            t.LoadRom(Roms.Image(title: Title));
            // Loading a ROM drops the captured project.
            Assert.Null(MainMenuManager.Instance.modProject);
        }
    }

    [Theory]
    [InlineData("none", true)]
    [InlineData("adsr", false)]
    [InlineData("pc", false)]
    [InlineData("sp", false)]
    [InlineData("pitch", false)]
    [InlineData("scene", false)]
    [InlineData("sceneNoCurrent", true)]
    [InlineData("disabled", false)]
    public void AReplacementAppliesOnlyWhenItsRangeAndFiltersMatch(string mismatch, bool applied)
    {
        using (TestScene t = OverlayOnCapturedSample())
        {
            AudioReplace r = Replacements()[0];
            r.audioData = new short[] { 1, 2, 3 };
            r.sampleRate = 16000;
            r.pitchAdj = 12;
            // 0x8F, 0xFFC0 and 0xEF match the key-on's ADSR1 and the captured PC and SP, so each
            // case spoils one filter only.
            r.adsrFilters.Add(mismatch == "adsr" ? 0x11 : 0x8F);
            r.spcPCFilters.Add(mismatch == "pc" ? 0x1234 : 0xFFC0);
            r.spcSPFilters.Add(mismatch == "sp" ? 0x10 : 0xEF);
            // 0x1000 equals the played pitch and still applies, so the minimum is inclusive;
            // 0x1001 rejects it.
            r.minPitchDet = mismatch == "pitch" ? 0x1001 : 0x1000;
            r.sceneFilters.Add("Boss");
            // With no current scene set, the Boss filter still lets the replacement apply.
            if (mismatch != "sceneNoCurrent")
            {
                MainMenuManager.Instance.modData.sceneData.Add(new SceneData { sceneName = mismatch == "scene" ? "Other" : "Boss" });
                t.scene.ui.SetCurrentScene(mismatch == "scene" ? "Other" : "Boss");
            }
            t.scene.menu.GetGameSettings().disEnhanceAudio = mismatch == "disabled";
            DSPAudio.VoiceState v = KeyOn(t, 0, 0x1000);
            Assert.Equal(applied ? DSPAudio.VoiceModState.Modify : DSPAudio.VoiceModState.None, v.mod_state);
            if (applied)
            {
                Assert.Same(r.audioData, v.mod_wave_data);
                // The expected 1.0 fits 16000 / 32000 × 2^(12/12): half the native rate, raised
                // one octave by pitchAdj 12.
                Assert.Equal(1.0f, v.mod_wave_pitch, 3);
            }
        }
    }

    [Fact]
    public void OverlayListsAddsDeletesAndWritesEditedFieldsBack()
    {
        using (TestScene t = OverlayOnCapturedSample())
        {
            AudioReplaceOverlay overlay = t.scene.audioOverlay;
            List<AudioReplace> data = Replacements();
            // Each captured PC is printed in hex followed by a space.
            Assert.Equal("PC: FFC0 ", overlay.pcText.text);
            overlay.NewEntry();
            Assert.Equal(2, Entries(t).Count);
            AudioReplaceEntry e = Entries(t)[1];
            // A cleared field does not parse; editing goes on.
            e.minPitch.text = "";
            // The entry stays usable after the exception; the next edits still write back.
            Assert.Throws<System.FormatException>(e.UpdateText);
            e.minPitch.text = "16";
            e.pitchAdj.text = "-2.5";
            // Hex tokens split on any run of spaces: " a  8f" gives 0x0A and 0x8F, shown back as
            // "0A 8F"; "0x1F" is accepted and shown as "001F".
            e.adsrFilters.text = " a  8f";
            e.pcFilters.text = "0x1F";
            // Scene names are split on spaces with blanks dropped.
            e.sceneFilters.text = " Boss  Town ";
            e.UpdateText();
            Assert.Equal((16, -2.5f), (data[1].minPitchDet, data[1].pitchAdj));
            Assert.Equal(new[] { 0x0A, 0x8F }, data[1].adsrFilters);
            Assert.Equal(new[] { "Boss", "Town" }, data[1].sceneFilters);
            Assert.Equal(("0A 8F", "001F"), (e.adsrFilters.text, e.pcFilters.text));

            // Reopening lists the saved entries; deleting the selected one drops it from both lists.
            Texture wave = overlay.waveImage.texture;
            t.scene.modAudioManager.OpenAudioReplace(Captured().Item1);
            Assert.Equal("16", Entries(t)[1].minPitch.text);
            overlay.scrollViewControls.OnSelected(0);
            overlay.DelEntry();
            Assert.Equal(16, Assert.Single(data).minPitchDet);
            // The captured source's replacement list shrinks with the mod data.
            Assert.Single(Captured().Item2.audioReplaceData);
            Assert.Single(Entries(t));
            t.Frames(1);
            // The old texture compares equal to null under Unity's overloaded == once destroyed,
            // and a new one has been set.
            Assert.True(wave == null && overlay.waveImage.texture != null);
        }
    }

    [Fact]
    public void OverlayOnAFreshCaptureListsTheLoadedModsReplacements()
    {
        uint2 hash;
        using (TestScene first = OverlayOnCapturedSample())
        {
            // The first scene only supplies the sample's hash; the mod below is built for it.
            hash = Captured().Item1;
        }
        ModData mod = MakeMod();
        mod.audioReplaceData.Add(hash, new AudioReplaceData { data = new List<AudioReplace> { new AudioReplace(), new AudioReplace() } });
        mod.audioReplaceData[hash].data.ForEach(r => r.InitDefault());
        mod.audioReplaceData[hash].data[0].audioData = new short[] { 1, 2, 3 };
        using (TestScene t = WithMod(mod))
        {
            t.LoadRom(Roms.Image(title: Title));
            t.scene.modAudioManager.ToggleAudioCapture();
            KeyOn(t, 0, 0x1000);
            t.scene.modAudioManager.OpenAudioReplace(hash);
            Assert.Equal(2, Entries(t).Count);
            // Opening copies the mod's two replacements into the freshly captured source.
            Assert.Equal(2, Captured().Item2.audioReplaceData.Count);
            // The row of a loaded sample with no imported source is edited.
            Entries(t)[0].minPitch.text = "16";
            Entries(t)[0].UpdateText();
            Assert.Equal(16, Replacements()[0].minPitchDet);
        }
    }

    [Fact]
    public void AStereoWavIsImportedThroughTheOpenOverlayLoopedBlendedAndReplacesTheSample()
    {
        using (TestScene t = OverlayOnCapturedSample())
        {
            string dir = Directory.CreateDirectory(Path.Combine(t.folder, "wav")).FullName;
            AudioClip clip = AudioClip.Create("kick", 8, 2, 22050, false);
            // Interleaved stereo: left samples are 0, 0.125 … 0.875, right all −1.
            clip.SetData(Enumerable.Range(0, 16).Select(i => i % 2 == 1 ? -1f : i / 16f).ToArray(), 0);
            File.WriteAllBytes(Path.Combine(dir, "kick.wav"), WavUtility.FromAudioClip(clip));
            t.scene.menu.mainMenuSettings.loadPath = dir;
            AudioReplaceEntry e = Entries(t)[0];
            e.ImportAudio();
            // Return is pressed during the frame to confirm the highlighted file.
            t.Frames(1, KeyCode.Return);
            AudioReplace r = Replacements()[0];
            short[] raw = r.audioData.ToArray();
            Assert.Equal(8, raw.Length);
            // raw[i] stays within −3..0 of i × 4096, which only the left channel scaled near 32767
            // gives: 0.875 × 32767 ≈ 28671 against 7 × 4096 = 28672.
            Assert.All(raw.Select((s, i) => s - i * 4096), d => Assert.InRange(d, -3, 0));
            Assert.Equal((22050, -1), (r.sampleRate, r.loopPoint));
            // The name shows the sample count in brackets, then the file name without extension.
            Assert.Equal("[8] kick", e.audioName.text);

            e.loopToggle.isOn = true;
            e.EnvToggleSet();
            e.loopOfs.text = "4";
            e.loopBlend.text = "4";
            e.UpdateText();
            e.loopBlend.text = "2";
            e.UpdateText();
            // Each edit recomputes from the imported samples, so blends do not stack; with loop
            // point 4 and blend 2 only the last sample changes, to the mean of raw[7] and raw[3].
            Assert.Equal(raw.Take(7).Append((short)((raw[7] + raw[3]) / 2)), r.audioData);
            e.loopBlend.text = "5";
            e.UpdateText();
            // A blend of 5 is longer than the loop offset of 4 and leaves the samples unchanged.
            Assert.Equal(raw, r.audioData);

            DSPAudio.VoiceState v = KeyOn(t, 0, 0x1000);
            // The loop offset reaches the voice as its loop point.
            Assert.Equal((DSPAudio.VoiceModState.Modify, 4), (v.mod_state, v.mod_loop_point));
            Assert.Same(r.audioData, v.mod_wave_data);
        }
    }

    [Fact]
    public void TheDecodedSampleIsDrawnPlayedAndExportedAndAReplacementPlayed()
    {
        using (TestScene t = OverlayOnCapturedSample())
        {
            AudioReplaceOverlay overlay = t.scene.audioOverlay;
            Color[] wave = ((Texture2D)overlay.waveImage.texture).GetPixels();
            Assert.Equal((Color.white, Color.black), (wave[0 + 18 * 512], wave[0]));
            Assert.Equal(Color.white, wave[6 + 127 * 512]);

            overlay.PlayAudio();
            float[] buffer = new float[8];
            // The audio callback is private, so it is invoked by reflection with 8 floats and 2
            // channels, four stereo frames.
            MethodInfo callback = typeof(ModAudioManager).GetMethod("OnAudioFilterRead", BindingFlags.Instance | BindingFlags.NonPublic);
            callback.Invoke(t.scene.modAudioManager, new object[] { buffer, 2 });
            Assert.Equal(new[] { 0.0625f, 0.0625f, 0.0625f, 0.0625f, 0.125f, 0.125f }, buffer.Take(6));
            // Decoding the sample again while it plays leaves the playback as it was.
            t.scene.ui.GetBRRDecodedData(Sample, null);
            callback.Invoke(t.scene.modAudioManager, new object[] { buffer, 2 });
            // The next call continues from where the last stopped, so decoding again did not
            // restart playback.
            Assert.Equal(0.1875f, buffer[0]);
            t.Frames(1);
            callback.Invoke(t.scene.modAudioManager, new object[] { buffer = new float[8], 2 });
            // After a frame the callback outputs only zeros.
            Assert.All(buffer, s => Assert.Equal(0f, s));

            AudioReplace r = Replacements()[0];
            r.audioData = new short[] { 100, 200, 300 };
            r.pitchAdj = 12;
            Entries(t)[0].PlayAudio();
            AudioSource source = t.scene.modAudioManager.GetComponent<AudioSource>();
            Assert.True(source.isPlaying);
            // The clip holds the three replacement samples at 32000 Hz; pitchAdj 12 gives pitch 2,
            // one octave up.
            Assert.Equal((3, 32000), (source.clip.samples, source.clip.frequency));
            Assert.Equal(2f, source.pitch, 3);
            Entries(t)[0].PlayAudio();
            // A second PlayAudio on the same row stops it.
            Assert.False(source.isPlaying);

            t.scene.menu.mainMenuSettings.loadPath = t.folder;
            overlay.Export();
            AudioClip exported = WavUtility.ToAudioClip(Path.Combine(t.folder, Captured().Item2.audioName + ".wav"));
            exported.GetData(buffer, 0);
            // Two BRR blocks of 16 samples give 32 mono samples.
            Assert.Equal((32, 1, 32000), (exported.samples, exported.channels, exported.frequency));
            // Sample 6 is 7 × 4096 = 28672, the last non-zero value of the test sample.
            Assert.Equal(28672 / 32767f, buffer[6], 3);
        }
    }

    [Fact]
    public void GameOptionsDialogSwitchesOverclockOffForTheGameAndItStaysOffAfterARestart()
    {
        using (TestScene t = WithMod(MakeMod()))
        {
            t.Frames(1);
            string rom = t.LoadRom(Roms.Image(title: Title));
            Assert.Equal(1.5f, t.scene.executor.clockSpeedRatio);
            // Escape is pressed during the frame, opening the menu.
            t.Frames(1, KeyCode.Escape);
            t.scene.menu.menus[1].entries.Single(e => e.action == MainMenuMenuEntry.EntryAction.GameOptions).OnClick();
            t.Frames(1);
            GameOptionsCheckbox overclock = t.scene.menu.gameSpecificDialog.GetComponentsInChildren<GameOptionsCheckbox>(false).Single(c => c.optionType == GameOptionsCheckbox.OptionType.EnhanceOC);
            // The checkbox starts on because the mod's overclock is active.
            Assert.True(overclock.toggle.isOn);
            overclock.toggle.isOn = false;
            t.scene.menu.ContinueGame();
            t.Frames(1);
            // The option takes effect when the game continues.
            Assert.Equal(1.0f, t.scene.executor.clockSpeedRatio);
            EngineRunner.Quit();
            // A new scene built over the same data folder reads the settings written at quit.
            SceneBuilder.Scene s = SceneBuilder.Build(Path.Combine(t.folder, "data"));
            // An empty gameToLoad keeps the new scene from starting a game.
            s.menu.gameToLoad = "";
            t.Frames(1);
            // Per-game settings are keyed by the ROM's path.
            Assert.True(s.menu.mainMenuSettings.gameSettings[rom].disEnhanceOC);
        }
    }

    [Fact]
    public void TheEditMenuCapturesASampleListsItAndItsOverlayReplacesItAndClosesOnEscape()
    {
        using (TestScene t = GameWithMod())
        {
            // Edit entry 0 switches capture on; Escape returns to the game.
            EditEntry(t, 0);
            MenuTests.Press(t, KeyCode.Escape);
            KeyOn(t, 0, 0x1000);
            // The bar is already on Edit, so no Right presses are needed.
            EditEntry(t, 1, true);
            // Right enters the sample list and Return opens the first sample's overlay.
            MenuTests.Press(t, KeyCode.RightArrow, KeyCode.Return);
            Assert.Equal(Captured().Item2.audioName, t.scene.modAudioManager.sampleEntries[0].text.text);
            Assert.Equal(Captured().Item2.audioName, t.scene.audioOverlay.sampleName.text);
            Entries(t)[0].adsrFilters.text = "8F";
            Entries(t)[0].UpdateText();
            Replacements()[0].audioData = new short[] { 1, 2, 3 };
            Captured().Item2.audioReplaceData[0].audioData = new[] { 1, 2, 3 };
            MenuTests.Press(t, KeyCode.Escape);
            Assert.True(!t.scene.audioOverlay.gameObject.activeSelf && t.scene.menu.overlays.Count == 0 && t.scene.executor.IsExecuting());
            // Closing with Escape puts the edited replacements into the running mod's data, so the
            // key-on uses that wave.
            Assert.Same(t.scene.executor.modData.audioReplaceData[Captured().Item1].data[0].audioData, KeyOn(t, 0, 0x1000).mod_wave_data);

            // Opened again, the row shows the saved filter and an edit keeps it.
            EditEntry(t, 1, true);
            MenuTests.Press(t, KeyCode.RightArrow, KeyCode.Return);
            // Parsing the shown "8F" again leaves one filter, not a duplicate.
            Entries(t)[0].UpdateText();
            Assert.Equal(("8F", 0x8F), (Entries(t)[0].adsrFilters.text, Assert.Single(Replacements()[0].adsrFilters)));
        }
    }

    [Fact]
    public void TheEditMenuContinuesInPerspectiveEditWithItsHelpUntilEscape()
    {
        using (TestScene t = GameWithMod())
        {
            // Entry 7 resumes the game in edit mode with the menu hidden and help text in the HUD.
            EditEntry(t, 7);
            Assert.True(t.scene.executor.IsExecuting() && !t.scene.menu.gameObject.activeSelf);
            Assert.StartsWith("[Ortho]. Up/Down = Z axis", t.scene.hud.text.text);
            // Backspace switches between orthographic and perspective view.
            MenuTests.Press(t, KeyCode.Backspace);
            Assert.StartsWith("[Perspective]", t.scene.hud.text.text);
            MenuTests.Press(t, KeyCode.Escape);
            // Escape leaves edit mode: menu back, state Normal, HUD cleared.
            Assert.True(t.scene.menu.gameObject.activeSelf && t.scene.ui.emuState == EmuUIInterface.EmuState.Normal && t.scene.hud.text.text == "");
        }
    }
}
