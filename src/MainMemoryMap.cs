using System;
using System.IO;
using UnityEngine;

// maps addresses from 24-bit addr/data addresses to ram/rom/etc in the 65816
public class MainMemoryMap : MemoryMap
{
    /// <summary>
    /// Selects the handler for a 4KB page that has no backing array; set per page in Initialize and
    /// used only when the page's read or write reference is null.
    /// </summary>
    public enum MemMapFunction
    {
        None,
        IO,
        Expansion,
        SRAM,
        SRAMHiROM,
        DSP1,
        DSP1WRAM,
    }

    public SNESPPU snesPPU;
    public MasterExecutor masterExecutor;

    private RomLoader.RomInfo romInfo;
    private byte[] romData;

    private byte[] mainRam;
    private byte[] sram;

    // main memory map for 4096 banks (12 bit index)
    private byte[][] readBankReference;
    /// <summary>
    /// A page's array index is the full 24-bit address plus this offset, so one offset covers all
    /// 4096 addresses of the page; results outside the array read as 0.
    /// </summary>
    private int[] readBankOffset;

    /// <summary>
    /// None means unmapped: reads give 0 and writes are dropped.
    /// </summary>
    private MemMapFunction[] memMapFunctions; // for banks which aren't writeBankReference
    /// <summary>
    /// A null write reference with no function, as on every ROM page, makes the page read-only.
    /// </summary>
    private byte[][] writeBankReference;
    private int[] writeBankOffset;

    private CPU65c816 main65816CPU;

    private StreamWriter writer;
    public void Set65c816CPU(CPU65c816 mainCPU)
    {
        main65816CPU = mainCPU;
    }

    /// <summary>
    /// Writes all 128KB of work RAM, 16 bytes per line, labelled as banks 7E and 7F (the second
    /// 64KB is 7F).
    /// </summary>
    public void PeekMemory()
    {
        StreamWriter sr = File.CreateText("Dump_65816memory.txt");

        uint i;
        for (i = 0; i < 128 * 1024; i += 16)
        {
            sr.Write((i >= 64*1024 ? "7F" : "7E") + (i & 0xFFFF).ToString("X4") + " ");
            for (int j = 0; j < 16; ++j)
            {
                sr.Write(mainRam[i + j].ToString("X2") + " ");
            }
            sr.WriteLine();
        }

        sr.Close();
    }

    /// <summary>
    /// Dumps one 32KB ROM block, labelled as bank:8000-FFFF the way LoROM shows it; bank32KNo must
    /// stay within the ROM or the index throws.
    /// </summary>
    public void PeekROMMemory(int bank32KNo)
    {
        StreamWriter sr = File.CreateText("65816rom.txt");

        int i;
        for (i = 0; i < 32768; i += 16)
        {
            sr.Write(bank32KNo.ToString("X2") + (i + 0x8000).ToString("X4") + " ");
            for (int j = 0; j < 16; ++j)
            {
                sr.Write(romData[i + j + bank32KNo * 32768].ToString("X2") + " ");
            }
            sr.WriteLine();
        }

        sr.Close();
    }

    public byte[] GetRam()
    {
        return mainRam;
    }

    /// <summary>
    /// A .srm file wins over .sav when both exist. Only the overlapping bytes are copied: a short
    /// file leaves the rest at 0xFF, and a long file is cut to the SRAM size.
    /// </summary>
    public void LoadSaveData()
    {
        // first check if a save data file exists (battery-backed SRAM).
        // if it does, load it into sram data.
        String baseFilename = Path.GetDirectoryName(RomLoader.Instance.romInfo.filename) + "/" + Path.GetFileNameWithoutExtension(RomLoader.Instance.romInfo.filename);
        String savFilename = baseFilename + ".sav";
        String srmFilename = baseFilename + ".srm";

        if (File.Exists(srmFilename))
        {
            byte[] srmData = File.ReadAllBytes(srmFilename);
            Debug.Log("SRAM Data Loaded: " + srmData.Length);
            // load up to the size of the existing SRAM
            int copyAmount = Mathf.Min(srmData.Length, sram.Length);
            for (int i = 0; i < copyAmount; ++i)
            {
                sram[i] = srmData[i];
            }
        }
        else if (File.Exists(savFilename))
        {
            byte[] savData = File.ReadAllBytes(savFilename);
            Debug.Log("SAV Data Loaded: " + savData.Length);
            // load up to the size of the existing SRAM
            int copyAmount = Mathf.Min(savData.Length, sram.Length);
            for (int i = 0; i < copyAmount; ++i)
            {
                sram[i] = savData[i];
            }
        }
    }
    /// <summary>
    /// Runs only for cartridges with SRAM. It always writes .srm, so a game loaded from .sav is
    /// saved under .srm afterwards.
    /// </summary>
    public void SaveSaveData()
    {
        if (romInfo == null || romInfo.ramSize <= 0)
            return;

        if (RomLoader.Instance != null && RomLoader.Instance.romInfo != null && sram != null)
        {
            // save sram file (battery-backed SRAM)
            String baseFilename = Path.GetDirectoryName(RomLoader.Instance.romInfo.filename) + "/" + Path.GetFileNameWithoutExtension(RomLoader.Instance.romInfo.filename);
            String srmFilename = baseFilename + ".srm";
            File.WriteAllBytes(srmFilename, sram);
            Debug.Log("SRAM Data Saved.");
        }
    }

    private void OnApplicationQuit()
    {
        SaveSaveData();
    }

    /// <summary>
    /// Order matters: fixed low banks first, then ROM and SRAM for the map mode, then 7E-7F work
    /// RAM, then coprocessor pages. Each step overwrites pages set by the earlier ones.
    /// </summary>
    public override void Initialize()
    {
        base.Initialize();

        mainRam = new byte[128 * 1024];

        // initialize all RAM to 0xFF
        for (int i = 0; i < mainRam.Length; ++i)
            mainRam[i] = 0xFF;

        // cache the rom data
        romInfo = RomLoader.Instance.romInfo;
        romData = RomLoader.Instance.GetRomData();

        // RomInfo ram size is in kilobytes
        sram = new byte[romInfo.ramSize * 1024];

        // initialize all save data ram to 0xFF
        // SRAM is filled with 0xFF before the save file is loaded, so bytes the file doesn't cover
        // keep the power-on value.
        for (int i = 0; i < sram.Length; ++i)
        {
            sram[i] = 0xFF;
        }

        // if there's sram, load the save data
        if(romInfo.ramSize > 0)
            LoadSaveData();

        // 4096 entries of 4KB each cover the 24-bit space (addr >> 12).
        int bankCount = 4096;

        // memory map banks which are a reference to a rom/ram array
        readBankReference = new byte[bankCount][];
        readBankOffset = new int[bankCount];

        // these bank functions are set via rom type (LoROM, HiROM, etc)
        memMapFunctions = new MemMapFunction[bankCount];

        // write banks are mostly a reference; if there's no write reference, the bank's function handles the write
        writeBankReference = new byte[bankCount][];
        writeBankOffset = new int[bankCount];


        // 00-3f:0000-1fff,8000-ffff are the top-half banks which are standard among all LoROM/HiROM/ExLoROM/ExHiROMs

        // 00-3f, 80-bf banks
        for (int b = 0; b < 256; ++b)
        {
            // Bit 0x40 drops banks 40-7F and C0-FF, leaving 00-3F and 80-BF.
            if ((b & 0x40) != 0) // skip unused banks
                continue;

            int bankIndex = b << 4;
            int memIndex = b << 16;

            // in banks 00-3f and 80-bf, address 0000-1FFF is mirrored to 7E0000-7E1FFF.
            readBankReference[bankIndex + 0] = mainRam;
            // Subtracting the bank base maps b:0000-1FFF onto mainRam[0000-1FFF]. For example,
            // 81:0123 gives 0x810123 - 0x810000 = 0x0123.
            readBankOffset[bankIndex + 0] = -memIndex;

            readBankReference[bankIndex + 1] = mainRam;
            readBankOffset[bankIndex + 1] = -memIndex;

            writeBankReference[bankIndex + 0] = mainRam;
            writeBankOffset[bankIndex + 0] = -memIndex;

            writeBankReference[bankIndex + 1] = mainRam;
            writeBankOffset[bankIndex + 1] = -memIndex;

            //
            // IO banks (2000-5FFF)
            //
            for (int a = 0; a < 4; ++a)
            {
                // Pages 2-5 cover 2000-5FFF.
                memMapFunctions[bankIndex + a + 2] = MemMapFunction.IO;
            }

            //
            // Expansion Banks (6000-7FFF)
            //
            memMapFunctions[bankIndex + 6] = MemMapFunction.Expansion;
            memMapFunctions[bankIndex + 7] = MemMapFunction.Expansion;

        }

        //
        // extra map types
        // these are rom map banks specific to LoRom, HiRom, ExHiRom
        //
        switch (romInfo.memMapMode)
        {
            case RomLoader.MemoryMapMode.LoROM:
                //
                // LoROM map - 32k banks mapped into 00-7f:8000-ffff, mirrored in 80-ff
                //
                for (int b = 0; b < 128; ++b)
                {
                    int loBankIndex = (b + 0) << 4;
                    int hiBankIndex = (b + 128) << 4;

                    // The offset is -(b+1)*32768, so b:8000+x lands at b*32768 + x. For example,
                    // 01:8000 gives 0x18000 - 0x10000 = 0x8000, the second 32KB block.
                    int romOffset = -(b + 1) << 15;

                    // Only 8000-FFFF is ROM; pages 0-7 keep the low-bank mapping, or stay unmapped
                    // in banks 40-7F.
                    for (int i = 8; i < 16; ++i)
                    {
                        readBankReference[loBankIndex + i] = romData;
                        readBankOffset[loBankIndex + i] = romOffset;

                        readBankReference[hiBankIndex + i] = romData;
                        // Banks 80-FF mirror 00-7F by also subtracting 0x800000.
                        readBankOffset[hiBankIndex + i] = romOffset - (64*1024*128);
                    }
                }

                // init sram mapping only if it exists
                if (romInfo.ramSize > 0)
                {
                    // LoROM SRAM banks 70-7d (roms of 3mb+ keep 8000-ffff as rom)
                    int keptRomPages = 0;
                    // With 3MB or more, SRAM takes only 0000-7FFF in banks 70-7D, and 8000-FFFF
                    // stays ROM.
                    if (romInfo.romSize >= 3 * 1024 * 1024)
                        keptRomPages = 8;

                    for (int b = 0x70; b <= 0x7d; ++b)
                    {
                        int bankIndex = b << 4;
                        for (int i = 0; i < 16 - keptRomPages; ++i)
                        {
                            readBankReference[bankIndex + i] = null;
                            writeBankReference[bankIndex + i] = null;
                            memMapFunctions[bankIndex + i] = MemMapFunction.SRAM;
                        }
                    }
                }
                break;

            //
            // HiROM map - 64k banks mapped into 00:0000-ff:ffff
            // ExHiROM reads banks 00-3f and 40-7d from the rom data starting at 0x400000
            //
            case RomLoader.MemoryMapMode.HiROM:
            case RomLoader.MemoryMapMode.ExHiROM:
                bool isExHiROM = romInfo.memMapMode == RomLoader.MemoryMapMode.ExHiROM;

                // rom banks 00-3f, 80-bf (8000-ffff)
                for (int b = 0; b < 64; ++b)
                {
                    int loBankIndex = (b+0) << 4;
                    int hiBankIndex = (b+128) << 4;

                    for (int i = 8; i < 16; ++i)
                    {
                        readBankReference[loBankIndex + i] = romData;
                        // The offset is 0, so bank b maps to ROM byte b*65536 + address. For
                        // example, 01:8000 gives 0x18000. ExHiROM adds 4MB to read the upper half.
                        readBankOffset[loBankIndex + i] = isExHiROM ? (4 << 20) : 0;

                        readBankReference[hiBankIndex + i] = romData;
                        // 80-BF mirror 00-3F by subtracting 0x800000.
                        readBankOffset[hiBankIndex + i] = -64 * 1024 * 128;
                    }
                }

                // rom banks c0-ff
                for (int b = 64; b < 128; ++b)
                {
                    int bankIndex = (b + 128) << 4;

                    for (int i = 0; i < 16; ++i)
                    {
                        readBankReference[bankIndex + i] = romData;
                        // C0-FF map linearly from ROM byte 0: C0:0000 gives 0xC00000 - 0xC00000 =
                        // 0.
                        readBankOffset[bankIndex + i] = -(64*1024*192);
                    }
                }

                // rom banks 40-7d
                for (int b = 64; b < 126; ++b)
                {
                    int loBankIndex = (b + 0) << 4;
                    for (int i = 0; i < 16; ++i)
                    {
                        readBankReference[loBankIndex + i] = romData;
                        // Normal HiROM: 40:0000 gives 0x400000 - 0x400000 = 0, so these mirror
                        // C0-FD. ExHiROM: offset 0 reads ROM from 0x400000.
                        readBankOffset[loBankIndex + i] = isExHiROM ? (0) : (-(4 << 20));
                    }
                }

                // init sram mapping only if it exists
                if (romInfo.ramSize > 0)
                {
                    // HiROM SRAM banks 20-3f:6000-7fff
                    for (int b = 0x20; b <= 0x3f; b++)
                    {
                        int bankIndex = b << 4;
                        for (int i = 6; i < 8; i++)
                        {
                            // The references are cleared so the SRAM function runs and doesn't
                            // fall through to the ROM or RAM arrays set earlier.
                            readBankReference[bankIndex + i] = null;
                            writeBankReference[bankIndex + i] = null;
                            memMapFunctions[bankIndex + i] = MemMapFunction.SRAMHiROM;
                        }
                    }
                    // HiROM SRAM banks a0-bf:6000-7fff
                    for (int b = 0xa0; b <= 0xbf; b++)
                    {
                        int bankIndex = b << 4;
                        for (int i = 6; i < 8; i++)
                        {
                            readBankReference[bankIndex + i] = null;
                            writeBankReference[bankIndex + i] = null;
                            memMapFunctions[bankIndex + i] = MemMapFunction.SRAMHiROM;
                        }
                    }
                }
                break;
        }

        //
        // 7e-7f banks
        //
        int bank7ePage = 0x7e << 4;
        // 7E-7F are set after the ROM mapping so the LoROM loop's pages for these banks are
        // replaced by RAM. 32 pages span both banks: 7F:xxxx gives mainRam[0x10000 + xxxx].
        int bank7eBase = 0x7e0000;
        // 7e-7f banks
        for (int i = 0; i < 32; ++i)
        {
            readBankReference[bank7ePage + i] = mainRam;
            readBankOffset[bank7ePage + i] = -bank7eBase;

            writeBankReference[bank7ePage + i] = mainRam;
            writeBankOffset[bank7ePage + i] = -bank7eBase;
        }

        // Runs last so coprocessor pages override the ROM and SRAM pages set above.
        InitSpecialChips();
    }

    private void InitSpecialChips()
    {
        if (romInfo.coprocessorType == RomLoader.COProcessorType.DSP)
        {
            if (romInfo.memMapMode == RomLoader.MemoryMapMode.LoROM)
            {
                //
                // DSP1 LoROM 
                // 30-3Fh/B0-BFh:8000-BFFFh (mirrored in 38-3Fh/B8-BFh)
                //
                for (int b = 0x30; b <= 0x3F; ++b)
                {
                    int bankIndex = b << 4;
                    int hiBankIndex = (b + 0x80) << 4;

                    for (int i = 8; i < 16; ++i)
                    {
                        // The ROM reference is removed so DSP1 handles these LoROM 8000-FFFF
                        // pages.
                        readBankReference[bankIndex + i] = null;
                        writeBankReference[bankIndex + i] = null;
                        memMapFunctions[bankIndex + i] = MemMapFunction.DSP1;

                        readBankReference[hiBankIndex + i] = null;
                        writeBankReference[hiBankIndex + i] = null;
                        memMapFunctions[hiBankIndex + i] = MemMapFunction.DSP1;
                    }
                }
            }
            else
            {
                //
                // DSP1 HiROM
                // 00h-0Fh/80h-8Fh:6000h-6FFFh  --> DR  I/O interface (long-throw type address pins A1..0 = 0..0)
                // 00h-0Fh/80h-8Fh:7000h-7FFFh  --> SR  I/O interface (long-throw type address pins A1..0 = 0..1)
                //
                for (int i = 0; i <= 0x0F; ++i)
                {
                    int bankIndex = i << 4;
                    int hiBankIndex = (i + 128) << 4;

                    for (int j = 6; j < 8; ++j)
                    {
                        readBankReference[bankIndex + j] = null;
                        writeBankReference[bankIndex + j] = null;
                        memMapFunctions[bankIndex + j] = MemMapFunction.DSP1;

                        readBankReference[hiBankIndex + j] = null;
                        writeBankReference[hiBankIndex + j] = null;
                        memMapFunctions[hiBankIndex + j] = MemMapFunction.DSP1;
                    }
                }

                // 
                // 30h-3Fh/B0h-BFh:6000h-7FFFh (MIRRORED in 38h-3Fh/B8h-BFh)
                //
                for (int b = 0x30; b <= 0x3F; ++b)
                {
                    int bankIndex = b << 4;

                    for (int i = 6; i < 8; ++i)
                    {
                        readBankReference[bankIndex + i] = null;
                        writeBankReference[bankIndex + i] = null;
                        // In these banks this replaces the HiROM SRAM function on 6000-7FFF.
                        memMapFunctions[bankIndex + i] = MemMapFunction.DSP1WRAM;
                    }
                }
            }
        }

    }
    public override byte ReadMem(uint addr)
    {
        addr &= 0xFFFFFF; // limit address range to 24bit

        // Cheats
        if (masterExecutor.cheatCodes.ContainsKey((int)addr))
        {
            return masterExecutor.cheatCodes[(int)addr];
        }

        uint addrIndex = addr >> 12;
        byte[] bankRef = readBankReference[addrIndex];

        // if no bank ref, run one of the bank functions to read memory
        if (bankRef == null)
        {
            switch(memMapFunctions[addrIndex])
            {
                case MemMapFunction.IO:
                    return ReadIO(addr);
                case MemMapFunction.SRAM:
                    return ReadSRAM(addr);
                case MemMapFunction.SRAMHiROM:
                    return ReadSRAMHiROM(addr);
                case MemMapFunction.Expansion:
                    return ReadExpansion(addr);
                case MemMapFunction.DSP1:
                    return ReadDSP1(addr);
                case MemMapFunction.DSP1WRAM:
                    return ReadDSP1WRAM(addr);
                default:
                    // Covers None pages, which also includes ROM pages past the end of a small
                    // ROM.
                    return 0; // open bus
            }
        } else
        {
            // using RAM (with possibly negative offset), handle reading from the bank
            int idx = ((int)addr) + readBankOffset[addrIndex];
            // An offset can push the index below 0 or past the array, for example on a mirror
            // beyond the ROM size; those reads give 0.
            if (idx < 0 || idx >= bankRef.Length)
                return 0; // open bus

            return bankRef[idx];
        }
    }

    public override void WriteMem(uint addr, byte val)
    {
        addr &= 0xFFFFFF; // limit address range to 24bit

        uint addrIndex = addr >> 12;
        byte[] bankRef = writeBankReference[addrIndex];

        // Cheats apply only to reads; writes go to the real mapping.
        if(bankRef == null)
        {
            // for unspecified writes, do bank write functions; otherwise, ignore
            switch(memMapFunctions[addrIndex])
            {
                case MemMapFunction.IO:
                    WriteIO(addr, val);
                    break;
                case MemMapFunction.SRAM:
                    WriteSRAM(addr, val);
                    break;
                case MemMapFunction.SRAMHiROM:
                    WriteSRAMHiROM(addr, val);
                    break;
                case MemMapFunction.Expansion:
                    WriteExpansion(addr, val);
                    break;
                case MemMapFunction.DSP1:
                    WriteDSP1(addr, val);
                    break;
                case MemMapFunction.DSP1WRAM:
                    WriteDSP1WRAM(addr, val);
                    break;
            }
            return;
        }
        else
        {
            // using RAM (with possibly negative offset), handle writing from the bank
            int idx = ((int)addr) + writeBankOffset[addrIndex];
            // Out-of-range indexes are dropped rather than wrapped.
            if (idx < 0 || idx >= bankRef.Length)
                return; // read-only

            bankRef[idx] = val;
        }
    }

    public override byte ReadMemAddrWrap(uint bank, uint addr)
    {
        // bank must already be shifted into bits 16-23, for example 0x7E0000. Only the low 16 bits
        // of addr are kept, so 0x1FFFF with bank 0x7E0000 gives 0x7EFFFF, not 0x7F0000.
        uint addrWrap = bank + (addr & 0xFFFF);
        return ReadMem(addrWrap);
    }

    public override void WriteMemAddrWrap(uint bank, uint addr, byte val)
    {
        uint addrWrap = bank + (addr & 0xFFFF);
        WriteMem(addrWrap, val);
    }

    void RunSPC700()
    {
        // Brings the sound processor up to the current time, so a port read or write sees the
        // state it would have at this cycle.
        main65816CPU.CatchupSPC700();
    }

    //
    // IO Read Translation
    //
    private byte ReadIO(uint addr)
    {
        addr &= 0xFFFF; // IO limited to 64k range for address

        // APU ports 2140-2143 are mirrored throughout 2140-217F
        if (addr >= 0x2140 && addr <= 0x217F)
        {
            // Keeps bits 0-1 and the 0x2100 base. For example, 0x2175 & 0xFFC3 = 0x2141 (APUIO1).
            addr &= 0xFFC3;
        }

        // SPC Ports
        switch(addr)
        {
            case 0x2140: // APUIO0
                RunSPC700();
                return main65816CPU.GetSPCPortf4();
            case 0x2141: // APUIO1
                RunSPC700();
                return main65816CPU.GetSPCPortf5();
            case 0x2142: // APUIO2
                RunSPC700();
                return main65816CPU.GetSPCPortf6();
            case 0x2143: // APUIO3
                RunSPC700();
                return main65816CPU.GetSPCPortf7();
        }

        // The range includes 0x6000. Because the page functions set for 6000-7FFF are not IO, in
        // practice this receives 2000-5FFF.
        if (addr >= 0x2000 && addr <= 0x6000)
            return snesPPU.ReadIO(addr);
        else
        {
            Debug.Log("UNKNOWN IO READ: " + addr.ToString("x"));
            return 0;
        }
    }

    private void OutputDebug(string st)
    {

        // The file is created lazily on first use and closed in OnDestroy.
        if (writer == null)
        {
            writer = File.CreateText("SPCOutput.txt");
        }
        writer.WriteLine(st);

    }
    private void OnDestroy()
    {
        if (writer != null)
        {
            writer.Close();
        }
    }

    //
    // IO Write Translation (Ignore writes if this is a read-only port)
    //
    private void WriteIO(uint addr, byte val)
    {
        addr &= 0xFFFF; // IO limited to 64k range for address

        // APU ports 2140-2143 are mirrored throughout 2140-217F
        if (addr >= 0x2140 && addr <= 0x217F)
        {
            addr &= 0xFFC3;
        }

        switch(addr)
        {
            case 0x2140: // APUIO0
            case 0x2141: // APUIO1
            case 0x2142: // APUIO2
            case 0x2143: // APUIO3
                WriteSPC700(addr, val);
                return;
        }

        if (addr >= 0x2000 && addr <= 0x6000)
            snesPPU.WriteIO(addr, val);
        else
            Debug.Log("UNKNOWN IO WRITE: " + addr.ToString("x") + " " + val.ToString("x"));
    }

    /// <summary>
    /// Expects an already mirrored address from 2140-2143; any other address does nothing.
    /// </summary>
    public void WriteSPC700(uint addr, byte val)
    {
        switch(addr)
        {
            // SPC Ports
            case 0x2140: // APUIO0
                RunSPC700();
                main65816CPU.SetSPCPort2140(val);
                break;
            case 0x2141: // APUIO1
                RunSPC700();
                main65816CPU.SetSPCPort2141(val);
                break;
            case 0x2142: // APUIO2
                RunSPC700();
                main65816CPU.SetSPCPort2142(val);
                break;
            case 0x2143: // APUIO3
                RunSPC700();
                main65816CPU.SetSPCPort2143(val);
                break;
        }
    }

    // expansions
    // 00:6000-7fff and other banks
    private byte ReadExpansion(uint addr)
    {
        addr &= 0xFFFF;
        return 0;
    }

    private void WriteExpansion(uint addr, byte val)
    {
        addr &= 0xFFFF;
    }

    // LoROM SRAM Mapping
    private byte ReadSRAM(uint addr)
    {
        // Zero-length SRAM would make the modulo divide by zero.
        if (sram.Length == 0)
            return 0;

        // Low 15 bits plus (bank & 0xF) * 32KB, wrapped to the SRAM size. For example, 71:0010
        // gives 0x0010 + 1*0x8000 = 0x8010. Bank 70 gives block 0.
        addr = (addr & 0x7fff) + ((addr >> 16) & 0xf) * 32768;
        return sram[addr % sram.Length];
    }

    // LoROM SRAM Mapping
    private void WriteSRAM(uint addr, byte val)
    {
        if (sram.Length == 0)
            return;

        addr = (addr & 0x7fff) + ((addr >> 16) & 0xf) * 32768;
        sram[addr % sram.Length] = val;
    }

    // HiROM SRAM mapping
    private byte ReadSRAMHiROM(uint addr)
    {
        if (sram.Length == 0)
            return 0;

        // Low 13 bits plus (bank & 31) * 8KB, wrapped to the SRAM size. For example, 21:6005 gives
        // 0x0005 + 0x2000 = 0x2005. A0-BF alias 20-3F, and 20 gives block 0.
        addr = (addr & 0x1FFF) + ((addr >> 16) & 31) * 8192;
        return sram[addr % sram.Length];
    }

    // HiROM SRAM Mapping
    private void WriteSRAMHiROM(uint addr, byte val)
    {
        // Zero-length SRAM would make the modulo divide by zero.
        if (sram.Length == 0)
            return;

        addr = (addr & 0x1FFF) + ((addr >> 16) & 31) * 8192;
        sram[addr % sram.Length] = val;
    }

    // DSP
    private byte ReadDSP1(uint addr)
    {
        return 0;
    }

    private void WriteDSP1(uint addr, byte val)
    {
        addr &= 0xFFFF;
    }
    private byte ReadDSP1WRAM(uint addr)
    {
        addr &= 0xFFFF;
        return 0;
    }

    private void WriteDSP1WRAM(uint addr, byte val)
    {
        addr &= 0xFFFF;
    }
}
