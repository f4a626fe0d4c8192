/*
 * Reads a cartridge ROM image from a file, or from the first zip entry whose name ends in .smc,
 * .sfc, .swc or .ufo. It strips a 512-byte copier header and picks the memory map by scoring the
 * candidate internal headers at 0x7FC0, 0xFFC0 and 0x40FFC0. From the winning header it fills a
 * RomInfo, then stores the bytes and sets the loaded flag. ScoreHeader feeds both IsHiROM and the
 * ExHiROM test, and GetROMType decodes the chip byte of the chosen header. Other code reaches the
 * loader through the static Instance set in Awake.
 */
using System;
using System.IO;
using System.IO.Compression;
using UnityEngine;
public class RomLoader : MonoBehaviour
{
    /// <summary>
    /// Filled only by StartLoadRom, from the header at the offset chosen for the detected memory
    /// map.
    /// </summary>
    public class RomInfo
    {
        public string filename;
        public string cartridgeTitle;
        /// <summary>
        /// In bytes: 1024 shifted left by the header's size byte, so a byte of 0x0C gives 4194304.
        /// </summary>
        public int romSize;
        /// <summary>
        /// 0 when the header byte is 0, otherwise 1 shifted by that byte, with no 1024 factor: a
        /// byte of 3 gives 8.
        /// </summary>
        public int ramSize;
        public int country;
        public MemoryMapMode memMapMode;
        public COProcessorType coprocessorType;
    }

    public enum MemoryMapMode { LoROM, HiROM, ExHiROM }

    public enum COProcessorType { NONE, DSP, SuperFX, OBC1, SA1, SDD1, SRTC, SuperGameBoy, Cx4, ST010, ST018, SPC7110 }

    public enum ROMType { ROM, ROM_RAM, ROM_RAM_BATTERY, ROM_COPROCESSOR, ROM_COPROCESSOR_RAM, ROM_COPROCESSOR_RAM_BATTERY, ROM_COPROCESSOR_BATTERY }

    /// <summary>
    /// Points at the last RomLoader whose Awake ran.
    /// </summary>
    public static RomLoader Instance;

    public RomInfo romInfo;

    private byte[] romData;
    /// <summary>
    /// Stays false until a load succeeds; a failed later load returns early and keeps the earlier
    /// data, info and flag.
    /// </summary>
    private bool loaded;

    void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Returns false when a zip holds no matching entry or when the image is under 32 KB after
    /// stripping. File and zip exceptions are not caught here and reach the caller.
    /// </summary>
    public bool StartLoadRom(string path)
    {
        byte[] data = null;
        // The extension test is case-insensitive through ToLower; any other path is read whole as
        // a raw image.
        if (path.ToLower().EndsWith(".zip"))
        {
            using (ZipArchive archive = ZipFile.OpenRead(path))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    string name = entry.FullName.ToLower();
                    if (name.EndsWith(".smc") || name.EndsWith(".sfc") || name.EndsWith(".swc") || name.EndsWith(".ufo"))
                    {
                        using (Stream stream = entry.Open())
                        {
                            using (MemoryStream ms = new MemoryStream())
                            {
                                stream.CopyTo(ms);
                                data = ms.ToArray();
                            }
                        }
                        // Only the first matching entry is used, in archive order; later ROM
                        // entries are ignored.
                        break;
                    }
                }
            }
        }
        else
        {
            data = File.ReadAllBytes(path);
        }

        // Null only on the zip path, when no entry had one of the four extensions.
        if (data == null)
            return false;

        // copier header: the same rule as LoadGameOverlay.GetFirst64K
        if ((data.Length & 0xFFFF) == 512)
        {
            // Example: 0x80200 bytes leaves 0x200 after masking with 0xFFFF, so the first 512
            // bytes are dropped and 0x80000 remain.
            byte[] stripped = new byte[data.Length - 512];
            Array.Copy(data, 512, stripped, 0, stripped.Length);
            data = stripped;
        }

        // The LoROM header occupies 0x7FC0..0x7FDF, so smaller images cannot be parsed.
        if (data.Length < 32768)
            return false;

        // IsHiROM answers false under 64 KB, so HiROM is chosen only when the header at 0xFFC0
        // fits inside the data.
        MemoryMapMode mode = IsHiROM(data) ? MemoryMapMode.HiROM : MemoryMapMode.LoROM;
        // 0x410000 is exactly 0x408000 + 0x8000, the smallest size that holds the header at
        // 0x40FFC0.
        if (data.Length >= 0x410000)
        {
            int best = Math.Max(ScoreHeader(data, 0, 0x20), ScoreHeader(data, 0x8000, 0x21));
            // ExHiROM needs a strictly higher score than both other candidates; a tie keeps LoROM
            // or HiROM.
            if (ScoreHeader(data, 0x408000, 0x25) > best)
                mode = MemoryMapMode.ExHiROM;
        }
        // The offset is added to 0x7FC0-based header addresses, giving 0x7FC0, 0xFFC0 or 0x40FFC0.
        int ofs = mode == MemoryMapMode.ExHiROM ? 0x408000 : (mode == MemoryMapMode.HiROM ? 0x8000 : 0);

        RomInfo info = new RomInfo();
        info.filename = Path.GetFullPath(path);
        info.cartridgeTitle = "";
        // Each of the 21 bytes becomes the char with the same code. Padding is kept and nothing is
        // trimmed.
        for (int i = 0; i < 21; i++)
        {
            info.cartridgeTitle += ((char)data[ofs + 0x7FC0 + i]).ToString();
        }
        info.memMapMode = mode;
        info.romSize = 1024 << data[ofs + 0x7FD7];
        info.ramSize = data[ofs + 0x7FD8] == 0 ? 0 : 1 << data[ofs + 0x7FD8];
        info.country = data[ofs + 0x7FD9];
        // Only the coprocessor is kept; the ROM/RAM/battery kind from GetROMType is dropped.
        info.coprocessorType = GetROMType(data, ofs).Item2;

        // These three fields are set together and only after every check has passed.
        romData = data;
        romInfo = info;
        loaded = true;
        return true;
    }

    public bool Loaded()
    {
        return loaded;
    }

    public byte[] GetRomData()
    {
        // Returns the stored array itself, not a copy; it is null before the first successful
        // load.
        return romData;
    }

    /// <summary>
    /// Compares the LoROM header at 0x7FC0 with the HiROM header at 0xFFC0; a tie is LoROM.
    /// </summary>
    public bool IsHiROM(byte[] data)
    {
        // Below 64 KB the HiROM header at 0xFFC0 would lie outside the data.
        if (data.Length < 0x10000)
            return false;
        return ScoreHeader(data, 0x8000, 0x21) > ScoreHeader(data, 0, 0x20);
    }

    /// <summary>
    /// Scores a candidate header out of 7. A checksum/complement pair summing to 0xFFFF adds 4, a
    /// map byte matching mapMode adds 2, and a printable title adds 1. Example: a valid pair, map
    /// byte 0x31 (0x31 &amp; 0xEF = 0x21) tested as HiROM, and a printable title score 7. Callers
    /// must ensure that ofs + 0x7FDF is inside data.
    /// </summary>
    private int ScoreHeader(byte[] data, int ofs, int mapMode)
    {
        int h = ofs + 0x7FC0;
        int score = 0;
        // Both 16-bit words are little-endian, low byte first.
        int complement = data[h + 0x1C] | (data[h + 0x1D] << 8);
        int checksum = data[h + 0x1E] | (data[h + 0x1F] << 8);
        if (checksum + complement == 0xFFFF)
            score += 4;
        // bit 4 is the fast ROM flag
        if ((data[h + 0x15] & 0xEF) == mapMode)
            score += 2;
        // Every one of the 21 title bytes must lie in 0x20..0x7E, or the title earns nothing.
        bool printable = true;
        for (int i = 0; i < 21; i++)
        {
            if (data[h + i] < 0x20 || data[h + i] > 0x7E)
                printable = false;
        }
        if (printable)
            score += 1;
        return score;
    }

    /// <summary>
    /// Reads the chipset byte at offset + 0x7FD6: the low nibble gives the ROM/RAM/battery kind,
    /// the high nibble the coprocessor (for 0xF the custom chip byte at offset + 0x7FBF).
    /// </summary>
    public (ROMType, COProcessorType) GetROMType(byte[] data, int offset)
    {
        // Example: 0x35 has low nibble 5, giving ROM_COPROCESSOR_RAM_BATTERY, and high nibble 3,
        // giving SA1.
        int chip = data[offset + 0x7FD6];
        switch (chip)
        {
            // Bytes 0x00..0x02 are matched whole before the nibble split, so 0x10 falls to the
            // default below and means plain ROM.
            case 0x00:
                return (ROMType.ROM, COProcessorType.NONE);
            case 0x01:
                return (ROMType.ROM_RAM, COProcessorType.NONE);
            case 0x02:
                return (ROMType.ROM_RAM_BATTERY, COProcessorType.NONE);
        }

        ROMType romType;
        switch (chip & 0x0F)
        {
            case 0x03:
                romType = ROMType.ROM_COPROCESSOR;
                break;
            case 0x04:
                romType = ROMType.ROM_COPROCESSOR_RAM;
                break;
            case 0x05:
            case 0x09: // 9 adds a clock
            case 0x0A:
                romType = ROMType.ROM_COPROCESSOR_RAM_BATTERY;
                break;
            case 0x06:
                romType = ROMType.ROM_COPROCESSOR_BATTERY;
                break;
            // Low nibbles 0, 1, 2, 7, 8 and 0xB..0xF mean plain ROM whatever the high nibble is.
            default:
                return (ROMType.ROM, COProcessorType.NONE);
        }

        COProcessorType coprocessor = COProcessorType.NONE;
        // High nibbles 6..0xD map to no coprocessor.
        switch (chip >> 4)
        {
            case 0x0:
                coprocessor = COProcessorType.DSP;
                break;
            case 0x1:
                coprocessor = COProcessorType.SuperFX;
                break;
            case 0x2:
                coprocessor = COProcessorType.OBC1;
                break;
            case 0x3:
                coprocessor = COProcessorType.SA1;
                break;
            case 0x4:
                coprocessor = COProcessorType.SDD1;
                break;
            case 0x5:
                coprocessor = COProcessorType.SRTC;
                break;
            case 0xE:
                coprocessor = COProcessorType.SuperGameBoy;
                break;
            case 0xF:
                // The custom chip byte is read one byte before the header start; values other than
                // the four listed leave NONE.
                switch (data[offset + 0x7FBF])
                {
                    case 0x00:
                        coprocessor = COProcessorType.SPC7110;
                        break;
                    case 0x01:
                        coprocessor = COProcessorType.ST010;
                        break;
                    case 0x02:
                        coprocessor = COProcessorType.ST018;
                        break;
                    case 0x10:
                        coprocessor = COProcessorType.Cx4;
                        break;
                }
                break;
        }
        // With no recognised coprocessor the decoded ROM kind is discarded as well.
        if (coprocessor == COProcessorType.NONE)
            return (ROMType.ROM, COProcessorType.NONE);
        return (romType, coprocessor);
    }
}
