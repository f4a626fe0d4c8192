/*
 * Tests ROM loading from the file overlay to the memory map. Helpers open the load overlay on a
 * folder, pick its rows by name and load a further ROM after stopping the current one. Tests write
 * ROM images built by Roms.Image into the scene's folder, then check browsing, search, folder
 * history, the info panel and coprocessor prompts. They also cover the command-line player
 * process, PPU tracing, LoROM, HiROM and ExHiROM mapping, battery saves, region choice and header
 * parsing. Loaded ROM data is read back from RomLoader.Instance, so each check follows a load in
 * the same scene.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;

public class RomLoadTests
{
    // The overlay's live rows: folders (with "..", shortcuts, drives) or files.
    static List<LoadGameEntry> Rows(LoadGameOverlay o, bool dirs)
    {
        // Inactive children are fetched too and then filtered by activeSelf; the drive and load
        // controls are excluded. A row counts as a file only if its path is an existing file, so
        // "..", shortcuts and drives count as folders.
        return o.GetComponentsInChildren<LoadGameEntry>(true).Where(e => e != o.driveEntry && e != o.loadEntry && e != null
            && e.gameObject.activeSelf && File.Exists(e.GetFilenameWithPath()) != dirs).ToList();
    }

    /// <summary>
    /// Header titles are 21 characters, so expected titles are padded the same way.
    /// </summary>
    static string Title(string s) => s.PadRight(21);

    static LoadGameOverlay Open(TestScene t, string folder)
    {
        // The overlay reads loadPath when it becomes active; one frame lets it list the folder.
        t.scene.menu.mainMenuSettings.loadPath = folder;
        t.scene.loadOverlay.gameObject.SetActive(true);
        t.Frames(1);
        return t.scene.loadOverlay;
    }

    // Escape stops the running game and opens the menu, from where another ROM loads.
    static string LoadNext(TestScene t, byte[] image, string fileName = "game.sfc")
    {
        // Escape is pressed during a frame, then a second frame lets the menu settle before the
        // load.
        t.Frames(1, KeyCode.Escape);
        t.Frames(1);
        return t.LoadRom(image, fileName);
    }

    static LoadGameEntry Row(LoadGameOverlay o, string name)
    {
        // First throws if no row shows this name; folder rows are searched before file rows.
        return Rows(o, true).Concat(Rows(o, false)).First(e => e.fileName.text == name);
    }

    // An ExHiROM image: the header at 0x40FFC0 (map mode 0x25), each 64 KB bank's first byte its bank number.
    static byte[] ExHiRom()
    {
        // Only this image's 64-byte header is used; the 0x410000 bytes below are 65 banks of 64
        // KB.
        byte[] hi = Roms.Image(hiRom: true, title: "EXHIROM GAME", size: 0x10000);
        byte[] data = new byte[0x410000];
        for (int b = 0; b < 0x41; ++b)
        {
            // Each bank's first byte is its number, so a read shows which bank was mapped:
            // 0xC10000 gives 0x01.
            data[b << 16] = (byte)b;
        }
        Array.Copy(hi, 0xFFC0, data, 0x40FFC0, 64);
        // Offset 0x15 of the header is the map mode byte.
        data[0x40FFD5] = 0x25;
        // Seen at 0x008000, showing bank 00's upper half maps to offset 0x408000.
        data[0x408000] = 0xE8;
        // Seen at 0x808000, showing bank 80's upper half maps to offset 0x8000.
        data[0x8000] = 0x80;
        return data;
    }

    [Fact]
    public void OverlayBrowsesFiltersShowsInfoAndLoadsTheHighlightedRom()
    {
        using (TestScene t = new TestScene())
        {
            t.Frames(1);
            string games = Directory.CreateDirectory(Path.Combine(t.folder, "games")).FullName;
            string sub = Directory.CreateDirectory(Path.Combine(games, "sub")).FullName;
            Roms.Write(games, "alpha.sfc", Roms.Image(title: "ALPHA"));
            // A 512-byte copier header precedes this HiROM image; RAM code 1 gives 2 KB.
            Roms.Write(sub, "beta.smc", Roms.Image(hiRom: true, title: "BETA", ramSizeCode: 1), copierHeader: true);
            Roms.WriteZip(games, "gamma.zip", "in/gamma.sfc", Roms.Image(title: "GAMMA", country: 2));
            // A non-ROM file that must not be listed.
            File.WriteAllText(Path.Combine(games, "notes.txt"), "x");
            LoadGameOverlay o = Open(t, games);

            // Only ROMs in this folder are listed; the zip is named by its file, not by its inner
            // path.
            Assert.Equal(new[] { "alpha", "gamma" }, Rows(o, false).Select(e => e.GetFilename()).OrderBy(n => n));
            List<string> dirs = Rows(o, true).Select(e => e.fileName.text).ToList();
            Assert.Equal("..", dirs[0]);
            Assert.Equal("sub", dirs[1]);
            // A shortcut is listed only where its folder exists.
            string downloads = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
            Assert.Equal(Directory.Exists(downloads) ? downloads : null, Rows(o, true).FirstOrDefault(e => e.fileName.text == "[Downloads]")?.GetFilenameWithPath());
            Assert.All(Rows(o, true), e => Assert.True(Directory.Exists(e.GetFilenameWithPath()) || e.fileName.text == ".."));
            // A folder row's star slot shows the folder sprite.
            Assert.Same(Row(o, "sub").directory, Row(o, "sub").starred.sprite);
            Assert.Contains(dirs, d => DriveInfo.GetDrives().Any(v => v.Name == d));

            // Info panel of the highlighted file, plain then zipped.
            Row(o, "alpha.sfc").OnPointerEnter(null);
            Assert.Equal(Title("ALPHA"), o.gameTitle.text);
            // RAM is 1 << code KB, so this default image's 8K matches code 3, as code 5 gives 32
            // further down.
            Assert.Equal("ROM:128K RAM:8K\nCountry:1 DevID: 0\nRomVer:0 CoProc:NONE", o.gameInfo.text);
            Row(o, "gamma.zip").OnPointerEnter(null);
            Assert.Equal(Title("GAMMA"), o.gameTitle.text);

            // The search keeps files whose names contain the text, here only gamma.
            o.searchField.text = "gam";
            o.UpdateQuickSearch();
            Assert.Equal(new[] { "gamma" }, Rows(o, false).Select(e => e.GetFilename()));

            // Into the folder (copier header, HiROM), up with "..", back, forward.
            Row(o, "sub").OnClicked();
            t.Frames(1);
            Assert.Equal(sub, o.curPath.text);
            // Entering the folder shows the info of its only ROM without a hover.
            Assert.Equal(Title("BETA"), o.gameTitle.text);
            // The copier header is skipped when the header is read.
            Assert.StartsWith("ROM:128K RAM:2K", o.gameInfo.text);
            Row(o, "..").OnClicked();
            t.Frames(1);
            Assert.Equal(games, o.curPath.text);
            // Back and forward replay the history: back to sub, forward to games, and loadPath
            // follows.
            o.DirectoryBack();
            t.Frames(1);
            Assert.Equal(sub, o.curPath.text);
            o.DirectoryForward();
            t.Frames(1);
            Assert.Equal(games, o.curPath.text);
            Assert.Equal(games, t.scene.menu.mainMenuSettings.loadPath);

            // A folder that is gone shows an error and lists ".." and the drives; empty manual input there loads nothing.
            o.ChangeFolder(Path.Combine(games, "gone"));
            t.Frames(1);
            Assert.StartsWith("Error: ", o.error.text);
            Assert.Empty(Rows(o, false));
            Assert.Contains(Rows(o, true), e => DriveInfo.GetDrives().Any(v => v.Name == e.fileName.text));
            // Empty input loads nothing and the overlay stays open.
            o.LoadManualFile();
            Assert.True(o.gameObject.activeSelf);
            Row(o, "..").OnClicked();
            t.Frames(1);
            Assert.Equal(games, o.curPath.text);

            // A typed folder, then a typed file name relative to it.
            o.loadField.text = sub;
            o.LoadManualFile();
            t.Frames(1);
            Assert.Equal(sub, o.curPath.text);
            o.loadField.text = "missing.sfc";
            // A relative name is resolved against the current folder, and the error shows the full
            // path.
            o.LoadManualFile();
            Assert.Equal("Error: Cannot find " + Path.Combine(sub, "missing.sfc"), o.error.text);
            o.loadField.text = "beta.smc";
            o.LoadManualFile();
            t.Frames(1);
            // A successful load closes the overlay.
            Assert.False(o.gameObject.activeSelf);
            Assert.Equal(Title("BETA"), RomLoader.Instance.romInfo.cartridgeTitle);
            Assert.Equal(RomLoader.MemoryMapMode.HiROM, RomLoader.Instance.romInfo.memMapMode);

            // A click on a file row loads it: recent list, per-game data, PAL from the country.
            t.Frames(1, KeyCode.Escape);
            o = Open(t, games);
            // Reopened, the history ends at the opening folder: forward is off, back leads to sub.
            Assert.True(o.forwardEntry.disabled.activeSelf);
            o.DirectoryBack();
            Assert.Equal(sub, o.curPath.text);
            o.DirectoryForward();
            t.Frames(1);
            Row(o, "gamma.zip").OnClicked();
            t.Frames(1);
            Assert.Equal(Title("GAMMA"), RomLoader.Instance.romInfo.cartridgeTitle);
            // Country 2 selects PAL.
            Assert.False(t.scene.executor.IsNTSC);
            // Most recent file first; the third slot is empty.
            Assert.Equal(new[] { Path.Combine(games, "gamma.zip"), Path.Combine(sub, "beta.smc"), "" }, t.scene.menu.mainMenuSettings.lastLoadedFiles.Take(3));
            // Load counts are keyed by file name without extension.
            Assert.Equal(1, t.scene.ui.saveData.data["gamma"].timesLoaded);
        }
    }

    [Fact]
    public void AsksBeforeLoadingARomWhoseHeaderNamesACoprocessor()
    {
        using (TestScene t = new TestScene())
        {
            t.Frames(1);
            // Chipset 0x03 names the DSP coprocessor.
            Roms.Write(t.folder, "dsp.sfc", Roms.Image(chipset: 0x03, title: "DSP GAME"));
            LoadGameOverlay o = Open(t, t.folder);
            Assert.EndsWith("CoProc:DSP", o.gameInfo.text);
            Row(o, "dsp.sfc").OnClicked();
            t.Frames(1);
            // The click only asks; nothing loads until the dialog is accepted.
            Assert.False(RomLoader.Instance.Loaded());
            BasicOverlay dialog = t.scene.dialog;
            Assert.True(dialog.gameObject.activeSelf);
            Assert.StartsWith("DSP is currently not supported", dialog.body.text);
            dialog.OnAccept();
            t.Frames(1);
            // Accepting loads the ROM anyway with its coprocessor type recorded.
            Assert.Equal(RomLoader.COProcessorType.DSP, RomLoader.Instance.romInfo.coprocessorType);
            Assert.True(t.scene.executor.IsExecuting());
        }
    }

    [Fact]
    public void AsksForSuperFxWithBatteryAndForACustomChipWithAClock()
    {
        using (TestScene t = new TestScene())
        {
            t.Frames(1);
            // SuperFX (0x1A) and SPC7110 (0xF9) are each written to the same file and declined.
            foreach ((byte chipset, string name) in new[] { ((byte)0x1A, "SuperFX"), ((byte)0xF9, "SPC7110") })
            {
                Roms.Write(t.folder, "chip.sfc", Roms.Image(chipset: chipset));
                LoadGameOverlay o = Open(t, t.folder);
                Assert.EndsWith("CoProc:" + name, o.gameInfo.text);
                Row(o, "chip.sfc").OnClicked();
                t.Frames(1);
                Assert.StartsWith(name + " is currently not supported", t.scene.dialog.body.text);
                // Closing the dialog declines, so neither ROM loads.
                t.scene.dialog.OnClose();
                t.Frames(1);
            }
            Assert.False(RomLoader.Instance.Loaded());
        }
    }

    [Fact]
    public void OverlayInfoShowsNoRamForRamSizeZero()
    {
        using (TestScene t = new TestScene())
        {
            t.Frames(1);
            Roms.Write(t.folder, "noram.sfc", Roms.Image(ramSizeCode: 0));
            LoadGameOverlay o = Open(t, t.folder);
            Row(o, "noram.sfc").OnPointerEnter(null);
            // Code 0 shows 0K, not 1 << 0, so it means no RAM.
            Assert.StartsWith("ROM:128K RAM:0K\n", o.gameInfo.text);
        }
    }

    [Fact]
    public void PlayerLoadsTheRomOnItsCommandLineWritesTracesAndSavesSram()
    {
        string dir = Path.Combine(Path.GetTempPath(), "emu-cmd-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        try
        {
            string rom = Roms.Write(dir, "cmd.sfc", Roms.Image(title: "COMMAND LINE"));
            // The player runs as a separate process with the ROM path and all three trace flags.
            ProcessStartInfo psi = new ProcessStartInfo("dotnet", new[] { Path.Combine(AppContext.BaseDirectory, "player.dll"), rom, "--trace", "--spctrace", "--pputrace" })
                { WorkingDirectory = dir, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
            // The data folder is kept inside the temporary folder so it is removed with it.
            psi.Environment["EMU_DATA_PATH"] = Path.Combine(dir, "data");
            using (Process p = Process.Start(psi))
            {
                // Three newlines are written and input closed so any read of standard input
                // returns.
                p.StandardInput.Write("\n\n\n");
                p.StandardInput.Close();
                // Standard error is drained asynchronously so neither pipe can fill and block the
                // process.
                p.StandardError.ReadToEndAsync();
                p.StandardOutput.ReadToEnd();
                Assert.True(p.WaitForExit(60000));
                Assert.Equal(0, p.ExitCode);
            }
            Assert.StartsWith("RESET COMMAND LINE", File.ReadAllText(Path.Combine(dir, "trace.log")));
            Assert.StartsWith("0: PC:", File.ReadAllText(Path.Combine(dir, "spctrace.log")));
            Assert.True(File.Exists(Path.Combine(dir, "pputrace.log")));
            // The default image's 8 KB SRAM is written as cmd.srm beside the ROM.
            Assert.Equal(8192, new FileInfo(Path.Combine(dir, "cmd.srm")).Length);
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }

    [Fact]
    public void PpuTracerWritesEachRegisterAccessThroughTheMap()
    {
        // The tracer writes into the current directory, so it is moved into the scene's folder and
        // restored afterwards.
        string cwd = Environment.CurrentDirectory;
        using (TestScene t = new TestScene())
        {
            Environment.CurrentDirectory = t.folder;
            try
            {
                t.scene.executor.gameObject.AddComponent<PPUTracer>();
                t.Frames(1);
                t.LoadRom(Roms.Image());
                MainMemoryMap map = t.scene.executor.CoreMemoryMap;
                // Written through the bank 80 mirror and read at bank 00: the log shows only the
                // register address, 2105.
                map.WriteMem(0x802105, 0x07);
                Assert.Equal(0x07, map.ReadMem(0x002105));
                // After a frame's debug output, later debug lines go to a new file.
                t.scene.executor.OutputFrameDebug();
                t.Frames(1);
                t.scene.executor.OutputDebug("after");
                EngineRunner.Quit();
                string[] lines = File.ReadAllLines(Path.Combine(t.folder, "pputrace.log"));
                // Only the last 9 characters of each line are compared.
                Assert.Equal(new[] { "W 2105 07", "R 2105 07" }, lines.Select(l => l.Substring(l.Length - 9)));
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
            }
        }
    }

    [Fact]
    public void MapsLoRomRamMirrorsSramAndSoundPorts()
    {
        using (TestScene t = new TestScene())
        {
            byte[] image = Roms.Image();
            image[0x0000] = 0x11;
            image[0x8000] = 0x22;
            // LoROM banks hold 32 KB each, so bank 3's upper half is offset 3 × 0x8000 = 0x18000.
            image[0x18000] = 0x33;
            t.Frames(1);
            t.LoadRom(image);
            MainMemoryMap map = t.scene.executor.CoreMemoryMap;
            Assert.Equal(0x11, map.ReadMem(0x008000));
            Assert.Equal(0x22, map.ReadMem(0x018000));
            Assert.Equal(0x22, map.ReadMem(0x818000));
            Assert.Equal(0x33, map.ReadMem(0x038000));
            // Bank 4 maps offset 0x20000, just past the 128 KB image.
            Assert.Equal(0, map.ReadMem(0x048000)); // past the ROM's end
            map.WriteMem(0x008000, 0x99);
            // A write to ROM is ignored.
            Assert.Equal(0x11, map.ReadMem(0x008000));

            // Low RAM is mirrored in bank 80, so this lands at 7E1FFF.
            map.WriteMem(0x801FFF, 0x44);
            Assert.Equal(0x44, map.ReadMem(0x7E1FFF));
            map.WriteMem(0x7F0010, 0x55);
            // 7F0010 is WRAM offset 0x10010; 7E0010 keeps its power-on 0xFF.
            Assert.Equal(0xFF, map.ReadMem(0x7E0010));
            Assert.Equal(0x55, map.GetRam()[0x10010]);
            // The offset wraps within the bank: 0x11FFF & 0xFFFF = 0x1FFF, so 7E1FFF is read.
            Assert.Equal(0x44, map.ReadMemAddrWrap(0x7E0000, 0x11FFF));
            // 7F0000 + 0x1FFFE wraps to 7FFFFE the same way.
            map.WriteMemAddrWrap(0x7F0000, 0x1FFFE, 0x66);
            Assert.Equal(0x66, map.ReadMem(0x7FFFFE));

            map.WriteMem(0x700005, 0x77);
            Assert.Equal(0x77, map.ReadMem(0x702005)); // 8 KB SRAM repeats

            // 0xAA and 0xBB are what the sound CPU's boot code leaves in ports 0 and 1.
            Assert.Equal(0xAA, map.ReadMem(0x002140));
            // 0x217D & 3 = 1, so port 1's 0xBB is read.
            Assert.Equal(0xBB, map.ReadMem(0x80217D)); // 2140-2143 mirrored up to 217F
            map.WriteMem(0x002142, 0x5A);
            // A write to a port goes to the sound side's input for that port.
            Assert.Equal(0x5A, t.scene.executor.CPUCore65c816.GetSaveState().spcPortIn[2]);
        }
    }

    [Fact]
    public void LoRomOfFourMegabytesPutsSramBelow8000AndKeepsRomAbove()
    {
        using (TestScene t = new TestScene())
        {
            byte[] image = Roms.Image(size: 0x400000);
            // 0x70 × 0x8000 = 0x380000, so this byte shows at 0x708000 while the lower half of
            // bank 70 is SRAM.
            image[0x380000] = 0x70;
            t.Frames(1);
            t.LoadRom(image);
            MainMemoryMap map = t.scene.executor.CoreMemoryMap;
            map.WriteMem(0x700000, 0x5A);
            map.WriteMem(0x700001, 0xA5);
            Assert.Equal(0x5A, map.ReadMem(0x700000));
            Assert.Equal(0xA5, map.ReadMem(0x700001));
            Assert.Equal(0x70, map.ReadMem(0x708000));
        }
    }

    [Fact]
    public void MapsHiRomAndExHiRomBanksAndHiRomSram()
    {
        using (TestScene t = new TestScene())
        {
            byte[] image = Roms.Image(hiRom: true);
            image[0x0000] = 0x11;
            image[0x18000] = 0x22;
            t.Frames(1);
            t.LoadRom(image);
            MainMemoryMap map = t.scene.executor.CoreMemoryMap;
            Assert.Equal(0x22, map.ReadMem(0x018000));
            Assert.Equal(0x22, map.ReadMem(0x818000));
            // HiROM banks hold 64 KB, so C0:0000 and its bank 40 mirror read offset 0.
            Assert.Equal(0x11, map.ReadMem(0xC00000));
            Assert.Equal(0x11, map.ReadMem(0x400000));
            // HiROM SRAM sits at 6000–7FFF in banks 20–3F; bank A1 mirrors 21.
            map.WriteMem(0x216001, 0x5C);
            Assert.Equal(0x5C, map.ReadMem(0xA16001));
            Assert.Equal(0x5C, map.ReadMem(0x206001)); // 8 KB SRAM: bank 21 wraps onto 20

            LoadNext(t, ExHiRom(), "ex.sfc");
            Assert.Equal(RomLoader.MemoryMapMode.ExHiROM, RomLoader.Instance.romInfo.memMapMode);
            Assert.Equal(Title("EXHIROM GAME"), RomLoader.Instance.romInfo.cartridgeTitle);
            Assert.Equal(0xE8, map.ReadMem(0x008000));
            // Bank 40 maps the 64 KB bank of the same number.
            Assert.Equal(0x40, map.ReadMem(0x400000));
            Assert.Equal(0x01, map.ReadMem(0xC10000));
            // Bank 80's upper half reads offset 0x8000, unlike bank 00's.
            Assert.Equal(0x80, map.ReadMem(0x808000));
        }
    }

    [Fact]
    public void BatterySaveLoadsSrmElseSavAndIsWrittenOnQuitAndOnTheNextLoad()
    {
        using (TestScene t = new TestScene())
        {
            t.Frames(1);
            // Only a .sav exists, so it is loaded; its 16 bytes cover 700000–70000F.
            File.WriteAllBytes(Path.Combine(t.folder, "game.sav"), Enumerable.Repeat((byte)0x55, 16).ToArray());
            t.LoadRom(Roms.Image());
            MainMemoryMap map = t.scene.executor.CoreMemoryMap;
            Assert.Equal(0x55, map.ReadMem(0x70000F));
            Assert.Equal(0xFF, map.ReadMem(0x700010)); // past the short file: power-on value
            map.WriteMem(0x700001, 0x99);

            // Loading another ROM writes the previous one's full 8 KB SRAM to game.srm.
            LoadNext(t, Roms.Image(ramSizeCode: 0), "nosram.sfc");
            byte[] srm = File.ReadAllBytes(Path.Combine(t.folder, "game.srm"));
            Assert.Equal(8192, srm.Length);
            Assert.Equal(0x99, srm[1]);

            // A .srm now exists and is used in preference to the .sav.
            File.WriteAllBytes(Path.Combine(t.folder, "game.srm"), new byte[] { 0x21 });
            LoadNext(t, Roms.Image());
            Assert.Equal(0x21, map.ReadMem(0x700000));
            map.WriteMem(0x700002, 0x42);
            EngineRunner.Quit();
            Assert.Equal(0x42, File.ReadAllBytes(Path.Combine(t.folder, "game.srm"))[2]);
            // A ROM with RAM code 0 gets no .srm.
            Assert.False(File.Exists(Path.Combine(t.folder, "nosram.srm")));
        }
    }

    [Theory]
    [InlineData(1, true)]
    [InlineData(2, false)]
    [InlineData(13, true)]
    [InlineData(17, false)]
    public void CountryPicksNtscOrPal(byte country, bool ntsc)
    {
        using (TestScene t = new TestScene())
        {
            t.Frames(1);
            t.LoadRom(Roms.Image(country: country));
            Assert.Equal(ntsc, t.scene.executor.IsNTSC);
        }
    }

    [Fact]
    public void LoaderRejectsShortImagesAndZipsWithoutARomAndReadsChipsets()
    {
        using (TestScene t = new TestScene())
        {
            RomLoader loader = t.scene.romLoader;
            Assert.False(loader.StartLoadRom(Roms.Write(t.folder, "short.sfc", new byte[0x4000])));
            Assert.False(loader.StartLoadRom(Roms.WriteZip(t.folder, "none.zip", "readme.txt", Roms.Image())));
            Assert.False(loader.Loaded());

            Assert.True(loader.StartLoadRom(Roms.Write(t.folder, "c.smc", Roms.Image(ramSizeCode: 5), copierHeader: true)));
            Assert.Equal(0x20000, loader.GetRomData().Length);
            Assert.Equal(128 * 1024, loader.romInfo.romSize);
            Assert.Equal(32, loader.romInfo.ramSize);

            byte[] data = new byte[0x10000];
            // With both headers blank they score the same, and a tie is read as LoROM.
            Assert.False(loader.IsHiROM(data)); // a tie is LoROM
            // 0x7FD6 is the chipset byte of the LoROM header at 0x7FC0.
            data[0x7FD6] = 0x02;
            Assert.Equal((RomLoader.ROMType.ROM_RAM_BATTERY, RomLoader.COProcessorType.NONE), loader.GetROMType(data, 0));
            data[0x7FD6] = 0x35;
            Assert.Equal((RomLoader.ROMType.ROM_COPROCESSOR_RAM_BATTERY, RomLoader.COProcessorType.SA1), loader.GetROMType(data, 0));
            data[0x7FD6] = 0xF3;
            // With chipset 0xF3, the byte just before the header selects the chip: 0x10 gives Cx4.
            data[0x7FBF] = 0x10;
            Assert.Equal(RomLoader.COProcessorType.Cx4, loader.GetROMType(data, 0).Item2);

            // 0xCBF43926 is the standard CRC-32 check value for "123456789".
            Assert.Equal(0xCBF43926u, new Crc32().ComputeChecksum(Encoding.ASCII.GetBytes("123456789")));
        }
    }
}
