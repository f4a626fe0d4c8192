// Stand-in for the console's picture unit and its CPU-side I/O registers (not rebuilt): it keeps
// VRAM, CGRAM, OAM and the 2000-5FFF registers, the ports that write those memories, DMA and HDMA
// through the memory map, the frame-start copies and mid-frame register changes the tile tools
// read, and the dirty flags TileTextureGen uses. It draws nothing.
using System;
using System.IO;
using UnityEngine;

public class SNESPPU : MonoBehaviour
{
    [Serializable] public class PPUParams
    {
        public byte[] ppuStartFrame;
        public int[] scrollX;
        public int[] scrollY;
        public int[] startScrollX;
        public int[] startScrollY;
        public int vramAddr;
        public int vramPrefetch;
        public int cgAddr;
        public byte cgLatch;
        public int oamAddr;
        public byte oamLatch;
        public int wramAddr;
        public bool nmiFlag;
        public int autoreadLine;
        public bool[] hdmaDoTransfer;
        public bool[] hdmaTerminated;
    }

    public struct PPULineChange
    {
        public int lineNo;
        public uint address;
        public byte val;
    }

    public MasterExecutor masterExecutor;

    public byte[] _ppuStartFrame = new byte[0x100];
    public PPULineChange[] _ppuLineChanges = new PPULineChange[8192];
    public int _curPPUChangeIdx;

    public int _startScrollXBG1;
    public int _startScrollYBG1;
    public int _startScrollXBG2;
    public int _startScrollYBG2;
    public int _startScrollXBG3;
    public int _startScrollYBG3;
    public int _startScrollXBG4;
    public int _startScrollYBG4;

    public byte[] _dirty2bpp = new byte[4096];
    public byte[] _dirty4bpp = new byte[2048];
    public byte[] _dirty8bpp = new byte[1024];
    public int[] _dirtyMode7Tiles = new int[256];
    public byte[] _dirtycg2bpp = new byte[64];
    public byte[] _dirtycg4bpp = new byte[16];
    public byte _dirtycgmode7;
    public byte _dirtycg8bpp;

    private byte[] _vram = new byte[0x10000];
    private byte[] _cgram = new byte[512];
    private byte[] _cgramStartFrame = new byte[512];
    private byte[] _oam = new byte[544];
    private byte[] _oamStartFrame = new byte[544];
    private byte[] _io = new byte[0x4000];

    private int[] _scrollX = new int[4];
    private int[] _scrollY = new int[4];
    private int _vramAddr;
    private int _vramPrefetch;
    private int _cgAddr;
    private byte _cgLatch;
    private int _oamAddr;
    private byte _oamLatch;
    private int _wramAddr;
    private bool _nmiFlag;
    private int _autoreadLine = -1;
    private bool[] _hdmaDoTransfer = new bool[8];
    private bool[] _hdmaTerminated = new bool[8];

    private PPUTracer _tracer;

    private static readonly int[][] kDMAPatterns =
    {
        new[] { 0 }, new[] { 0, 1 }, new[] { 0, 0 }, new[] { 0, 0, 1, 1 },
        new[] { 0, 1, 2, 3 }, new[] { 0, 1, 0, 1 }, new[] { 0, 0 }, new[] { 0, 0, 1, 1 },
    };

    public void Init()
    {
        Array.Clear(_vram, 0, _vram.Length);
        Array.Clear(_cgram, 0, _cgram.Length);
        Array.Clear(_cgramStartFrame, 0, _cgramStartFrame.Length);
        Array.Clear(_oam, 0, _oam.Length);
        Array.Clear(_oamStartFrame, 0, _oamStartFrame.Length);
        _tracer = GetComponent<PPUTracer>();
        if (_tracer == null)
        {
            _tracer = masterExecutor.GetComponent<PPUTracer>();
        }
        ResetPPU();
    }

    public void ResetPPU()
    {
        Array.Clear(_io, 0, _io.Length);
        Array.Clear(_ppuStartFrame, 0, _ppuStartFrame.Length);
        _io[0x100] = 0x80;
        Array.Clear(_scrollX, 0, 4);
        Array.Clear(_scrollY, 0, 4);
        _startScrollXBG1 = _startScrollYBG1 = _startScrollXBG2 = _startScrollYBG2 = 0;
        _startScrollXBG3 = _startScrollYBG3 = _startScrollXBG4 = _startScrollYBG4 = 0;
        _vramAddr = 0;
        _vramPrefetch = 0;
        _cgAddr = 0;
        _oamAddr = 0;
        _wramAddr = 0;
        _nmiFlag = false;
        _autoreadLine = -1;
        Array.Clear(_hdmaDoTransfer, 0, 8);
        Array.Fill(_hdmaTerminated, true);
        _curPPUChangeIdx = 0;
        SetDirty();
    }

    public void SetDirty()
    {
        Array.Fill(_dirty2bpp, (byte)0x01);
        Array.Fill(_dirty4bpp, (byte)0x01);
        Array.Fill(_dirty8bpp, (byte)0x01);
        Array.Fill(_dirtyMode7Tiles, 0x01);
        Array.Fill(_dirtycg2bpp, (byte)0x01);
        Array.Fill(_dirtycg4bpp, (byte)0x01);
        _dirtycgmode7 = 0x01;
        _dirtycg8bpp = 0x01;
    }

    public byte[] GetPPUMemory()
    {
        return _vram;
    }

    public byte[] GetCGMemory()
    {
        return _cgram;
    }

    public byte[] GetCGMemoryStartFrame()
    {
        return _cgramStartFrame;
    }

    public byte[] GetOAMMemory()
    {
        return _oam;
    }

    public byte[] GetStartFrameOAMMemory()
    {
        return _oamStartFrame;
    }

    public byte[] GetIORegisters()
    {
        return _io;
    }

    public int GetOAMPriority()
    {
        return (_ppuStartFrame[0x03] & 0x80) != 0 ? _ppuStartFrame[0x02] : 0;
    }

    public byte GetNmiIrqValue()
    {
        return _io[0x2200];
    }

    public int GetIrqHValue()
    {
        return _io[0x2207] | ((_io[0x2208] & 1) << 8);
    }

    public int GetIrqVValue()
    {
        return _io[0x2209] | ((_io[0x220A] & 1) << 8);
    }

    public bool IsFastMemorySpeed()
    {
        return (_io[0x220D] & 1) != 0;
    }

    public bool IsOverscan()
    {
        return (_io[0x133] & 0x04) != 0;
    }

    public bool IsInterlace()
    {
        return (_io[0x133] & 0x01) != 0;
    }

    public bool JoypadAutoreadInProgress()
    {
        int line = masterExecutor.GetLineNo();
        return _autoreadLine >= 0 && line >= _autoreadLine && line < _autoreadLine + 3;
    }

    public void UpdateInput()
    {
        Array.Clear(_io, 0x2218, 8);
    }

    public void StartVBlank()
    {
        _nmiFlag = true;
        if ((_io[0x100] & 0x80) == 0)
        {
            _oamAddr = ((_io[0x103] & 1) << 9) | (_io[0x102] << 1);
        }
        if ((_io[0x2200] & 1) != 0)
        {
            _autoreadLine = masterExecutor.GetLineNo();
        }
    }

    public void UpdateJoypadTiming()
    {
        _autoreadLine = -1;
    }

    public void NewFrame(ref int cur65816Cycle)
    {
        _nmiFlag = false;
        Array.Copy(_io, 0x100, _ppuStartFrame, 0, 0x100);
        Array.Copy(_cgram, _cgramStartFrame, 512);
        Array.Copy(_oam, _oamStartFrame, 544);
        _startScrollXBG1 = _scrollX[0];
        _startScrollYBG1 = _scrollY[0];
        _startScrollXBG2 = _scrollX[1];
        _startScrollYBG2 = _scrollY[1];
        _startScrollXBG3 = _scrollX[2];
        _startScrollYBG3 = _scrollY[2];
        _startScrollXBG4 = _scrollX[3];
        _startScrollYBG4 = _scrollY[3];
        _curPPUChangeIdx = 0;

        byte hdmaEnable = _io[0x220C];
        if (hdmaEnable != 0)
        {
            cur65816Cycle += 18;
        }
        for (int ch = 0; ch < 8; ch++)
        {
            _hdmaTerminated[ch] = true;
            _hdmaDoTransfer[ch] = false;
            if ((hdmaEnable & (1 << ch)) == 0)
            {
                continue;
            }
            int r = 0x2300 + (ch << 4);
            _io[r + 8] = _io[r + 2];
            _io[r + 9] = _io[r + 3];
            byte lineCount = ReadHDMATable(ch);
            _io[r + 0xA] = lineCount;
            cur65816Cycle += 8;
            if (lineCount != 0)
            {
                if ((_io[r] & 0x40) != 0)
                {
                    _io[r + 5] = ReadHDMATable(ch);
                    _io[r + 6] = ReadHDMATable(ch);
                    cur65816Cycle += 16;
                }
                _hdmaTerminated[ch] = false;
                _hdmaDoTransfer[ch] = true;
            }
        }
    }

    public void UpdateHDMA(int lineNo, ref int cur65816Cycle)
    {
        byte hdmaEnable = _io[0x220C];
        bool any = false;
        for (int ch = 0; ch < 8; ch++)
        {
            if ((hdmaEnable & (1 << ch)) == 0 || _hdmaTerminated[ch])
            {
                continue;
            }
            any = true;
            int r = 0x2300 + (ch << 4);
            byte dmap = _io[r];
            bool indirect = (dmap & 0x40) != 0;
            cur65816Cycle += 8;
            if (_hdmaDoTransfer[ch])
            {
                int[] pattern = kDMAPatterns[dmap & 7];
                for (int i = 0; i < pattern.Length; i++)
                {
                    uint srcAddr;
                    if (indirect)
                    {
                        int ind = _io[r + 5] | (_io[r + 6] << 8);
                        srcAddr = (uint)((_io[r + 7] << 16) | ind);
                        ind = (ind + 1) & 0xFFFF;
                        _io[r + 5] = (byte)ind;
                        _io[r + 6] = (byte)(ind >> 8);
                    }
                    else
                    {
                        int tab = _io[r + 8] | (_io[r + 9] << 8);
                        srcAddr = (uint)((_io[r + 4] << 16) | tab);
                        tab = (tab + 1) & 0xFFFF;
                        _io[r + 8] = (byte)tab;
                        _io[r + 9] = (byte)(tab >> 8);
                    }
                    TransferByte(dmap, (uint)(0x2100 + ((_io[r + 1] + pattern[i]) & 0xFF)), srcAddr);
                    cur65816Cycle += 8;
                }
            }
            byte lineCount = (byte)((_io[r + 0xA] & 0x80) | ((_io[r + 0xA] - 1) & 0x7F));
            _io[r + 0xA] = lineCount;
            _hdmaDoTransfer[ch] = (lineCount & 0x80) != 0;
            if ((lineCount & 0x7F) == 0)
            {
                lineCount = ReadHDMATable(ch);
                _io[r + 0xA] = lineCount;
                if (indirect)
                {
                    _io[r + 5] = ReadHDMATable(ch);
                    _io[r + 6] = ReadHDMATable(ch);
                    cur65816Cycle += 16;
                }
                _hdmaTerminated[ch] = lineCount == 0;
                _hdmaDoTransfer[ch] = true;
            }
        }
        if (any)
        {
            cur65816Cycle += 18;
        }
    }

    private byte ReadHDMATable(int ch)
    {
        int r = 0x2300 + (ch << 4);
        int tab = _io[r + 8] | (_io[r + 9] << 8);
        byte val = masterExecutor.CoreMemoryMap.ReadMem((uint)((_io[r + 4] << 16) | tab));
        tab = (tab + 1) & 0xFFFF;
        _io[r + 8] = (byte)tab;
        _io[r + 9] = (byte)(tab >> 8);
        return val;
    }

    private void TransferByte(byte dmap, uint bAddr, uint aAddr)
    {
        if ((dmap & 0x80) == 0)
        {
            masterExecutor.CoreMemoryMap.WriteMem(bAddr, masterExecutor.CoreMemoryMap.ReadMem(aAddr));
        }
        else
        {
            masterExecutor.CoreMemoryMap.WriteMem(aAddr, masterExecutor.CoreMemoryMap.ReadMem(bAddr));
        }
    }

    private void StartDMA(byte channels)
    {
        for (int ch = 0; ch < 8; ch++)
        {
            if ((channels & (1 << ch)) == 0)
            {
                continue;
            }
            int r = 0x2300 + (ch << 4);
            byte dmap = _io[r];
            int[] pattern = kDMAPatterns[dmap & 7];
            int addr = _io[r + 2] | (_io[r + 3] << 8);
            int count = _io[r + 5] | (_io[r + 6] << 8);
            if (count == 0)
            {
                count = 0x10000;
            }
            int step = (dmap & 0x08) != 0 ? 0 : ((dmap & 0x10) != 0 ? -1 : 1);
            for (int i = 0; i < count; i++)
            {
                TransferByte(dmap, (uint)(0x2100 + ((_io[r + 1] + pattern[i % pattern.Length]) & 0xFF)), (uint)((_io[r + 4] << 16) | addr));
                addr = (addr + step) & 0xFFFF;
            }
            _io[r + 2] = (byte)addr;
            _io[r + 3] = (byte)(addr >> 8);
            _io[r + 5] = 0;
            _io[r + 6] = 0;
        }
    }

    private int VRAMWordAddress()
    {
        int addr = _vramAddr;
        switch ((_io[0x115] >> 2) & 3)
        {
            case 1:
                addr = (addr & 0xFF00) | ((addr & 0x001F) << 3) | ((addr >> 5) & 7);
                break;
            case 2:
                addr = (addr & 0xFE00) | ((addr & 0x003F) << 3) | ((addr >> 6) & 7);
                break;
            case 3:
                addr = (addr & 0xFC00) | ((addr & 0x007F) << 3) | ((addr >> 7) & 7);
                break;
        }
        return addr & 0x7FFF;
    }

    private void IncrementVRAMAddress()
    {
        int[] steps = { 1, 32, 128, 128 };
        _vramAddr = (_vramAddr + steps[_io[0x115] & 3]) & 0xFFFF;
    }

    private void PrefetchVRAM()
    {
        int word = VRAMWordAddress();
        _vramPrefetch = _vram[word * 2] | (_vram[word * 2 + 1] << 8);
    }

    private void WriteVRAM(int byteAddr, byte val)
    {
        _vram[byteAddr] = val;
        _dirty2bpp[byteAddr >> 4] = 1;
        _dirty4bpp[byteAddr >> 5] = 1;
        _dirty8bpp[byteAddr >> 6] = 1;
        if (byteAddr < 0x8000 && (byteAddr & 1) != 0)
        {
            _dirtyMode7Tiles[byteAddr >> 7] = 1;
        }
    }

    private void MarkColorDirty(int colorNo)
    {
        _dirtycg2bpp[colorNo >> 2] = 1;
        _dirtycg4bpp[colorNo >> 4] = 1;
        _dirtycg8bpp = 1;
        _dirtycgmode7 = 1;
    }

    private void ReportEvent(uint addr, byte val, bool isWrite)
    {
        PPUEvent ev = new PPUEvent();
        ev.frame = masterExecutor.GetFrameNo();
        ev.line = masterExecutor.GetLineNo();
        ev.dot = masterExecutor.GetPixelNo();
        ev.address = (ushort)addr;
        ev.value = val;
        ev.isWrite = isWrite;
        _tracer.LogEvent(ev);
    }

    private static bool IsLineRegister(uint addr)
    {
        return addr >= 0x2100 && addr <= 0x2133 && !(addr >= 0x2102 && addr <= 0x2104)
            && !(addr >= 0x2115 && addr <= 0x2119) && addr != 0x2121 && addr != 0x2122;
    }

    public byte ReadIO(uint addr)
    {
        int idx = (int)addr - 0x2000;
        byte val = _io[idx];
        switch (addr)
        {
            case 0x2138:
                val = _oam[_oamAddr < 0x200 ? _oamAddr : 0x200 + (_oamAddr & 0x1F)];
                _oamAddr = (_oamAddr + 1) & 0x3FF;
                break;
            case 0x2139:
                val = (byte)_vramPrefetch;
                if ((_io[0x115] & 0x80) == 0)
                {
                    PrefetchVRAM();
                    IncrementVRAMAddress();
                }
                break;
            case 0x213A:
                val = (byte)(_vramPrefetch >> 8);
                if ((_io[0x115] & 0x80) != 0)
                {
                    PrefetchVRAM();
                    IncrementVRAMAddress();
                }
                break;
            case 0x213B:
                val = _cgram[_cgAddr];
                _cgAddr = (_cgAddr + 1) & 0x1FF;
                break;
            case 0x2180:
                val = masterExecutor.CoreMemoryMap.GetRam()[_wramAddr];
                _wramAddr = (_wramAddr + 1) & 0x1FFFF;
                break;
            case 0x4210:
                val = (byte)((_nmiFlag ? 0x80 : 0) | 0x02);
                _nmiFlag = false;
                break;
            case 0x4212:
                val = (byte)((masterExecutor.IsInVBlank() ? 0x80 : 0) | (masterExecutor.IsInHBlank() ? 0x40 : 0) | (JoypadAutoreadInProgress() ? 0x01 : 0));
                break;
        }
        if (_tracer != null)
        {
            ReportEvent(addr, val, false);
        }
        return val;
    }

    public void WriteIO(uint addr, byte val)
    {
        int idx = (int)addr - 0x2000;
        if (_tracer != null)
        {
            ReportEvent(addr, val, true);
        }
        if (IsLineRegister(addr) && _curPPUChangeIdx < _ppuLineChanges.Length)
        {
            _ppuLineChanges[_curPPUChangeIdx].lineNo = masterExecutor.GetRenderLineNo();
            _ppuLineChanges[_curPPUChangeIdx].address = addr;
            _ppuLineChanges[_curPPUChangeIdx].val = val;
            _curPPUChangeIdx++;
        }
        _io[idx] = val;
        switch (addr)
        {
            case 0x2102:
            case 0x2103:
                _oamAddr = ((_io[0x103] & 1) << 9) | (_io[0x102] << 1);
                break;
            case 0x2104:
                if (_oamAddr < 0x200)
                {
                    if ((_oamAddr & 1) == 0)
                    {
                        _oamLatch = val;
                    }
                    else
                    {
                        _oam[_oamAddr - 1] = _oamLatch;
                        _oam[_oamAddr] = val;
                    }
                }
                else
                {
                    _oam[0x200 + (_oamAddr & 0x1F)] = val;
                }
                _oamAddr = (_oamAddr + 1) & 0x3FF;
                break;
            case 0x210D:
            case 0x210E:
            case 0x210F:
            case 0x2110:
            case 0x2111:
            case 0x2112:
            case 0x2113:
            case 0x2114:
                int bg = (int)(addr - 0x210D) >> 1;
                if (((addr - 0x210D) & 1) == 0)
                {
                    _scrollX[bg] = ((_scrollX[bg] >> 8) + (val << 8)) & 0xFFFF;
                }
                else
                {
                    _scrollY[bg] = ((_scrollY[bg] >> 8) + (val << 8)) & 0xFFFF;
                }
                break;
            case 0x2116:
            case 0x2117:
                _vramAddr = _io[0x116] | (_io[0x117] << 8);
                PrefetchVRAM();
                break;
            case 0x2118:
                WriteVRAM(VRAMWordAddress() * 2, val);
                if ((_io[0x115] & 0x80) == 0)
                {
                    IncrementVRAMAddress();
                }
                break;
            case 0x2119:
                WriteVRAM(VRAMWordAddress() * 2 + 1, val);
                if ((_io[0x115] & 0x80) != 0)
                {
                    IncrementVRAMAddress();
                }
                break;
            case 0x2121:
                _cgAddr = val << 1;
                break;
            case 0x2122:
                if ((_cgAddr & 1) == 0)
                {
                    _cgLatch = val;
                }
                else
                {
                    _cgram[_cgAddr - 1] = _cgLatch;
                    _cgram[_cgAddr] = (byte)(val & 0x7F);
                    MarkColorDirty(_cgAddr >> 1);
                }
                _cgAddr = (_cgAddr + 1) & 0x1FF;
                break;
            case 0x2180:
                masterExecutor.CoreMemoryMap.GetRam()[_wramAddr] = val;
                _wramAddr = (_wramAddr + 1) & 0x1FFFF;
                break;
            case 0x2181:
            case 0x2182:
            case 0x2183:
                _wramAddr = (_io[0x181] | (_io[0x182] << 8) | ((_io[0x183] & 1) << 16));
                break;
            case 0x4203:
                int product = _io[0x2202] * val;
                _io[0x2216] = (byte)product;
                _io[0x2217] = (byte)(product >> 8);
                break;
            case 0x4206:
                int dividend = _io[0x2204] | (_io[0x2205] << 8);
                int quotient = val == 0 ? 0xFFFF : dividend / val;
                int remainder = val == 0 ? dividend : dividend % val;
                _io[0x2214] = (byte)quotient;
                _io[0x2215] = (byte)(quotient >> 8);
                _io[0x2216] = (byte)remainder;
                _io[0x2217] = (byte)(remainder >> 8);
                break;
            case 0x420B:
                StartDMA(val);
                break;
        }
    }

    public PPUParams GetState()
    {
        PPUParams state = new PPUParams();
        StoreState(state);
        return state;
    }

    public void StoreState(PPUParams state)
    {
        state.ppuStartFrame = (byte[])_ppuStartFrame.Clone();
        state.scrollX = (int[])_scrollX.Clone();
        state.scrollY = (int[])_scrollY.Clone();
        state.startScrollX = new int[] { _startScrollXBG1, _startScrollXBG2, _startScrollXBG3, _startScrollXBG4 };
        state.startScrollY = new int[] { _startScrollYBG1, _startScrollYBG2, _startScrollYBG3, _startScrollYBG4 };
        state.vramAddr = _vramAddr;
        state.vramPrefetch = _vramPrefetch;
        state.cgAddr = _cgAddr;
        state.cgLatch = _cgLatch;
        state.oamAddr = _oamAddr;
        state.oamLatch = _oamLatch;
        state.wramAddr = _wramAddr;
        state.nmiFlag = _nmiFlag;
        state.autoreadLine = _autoreadLine;
        state.hdmaDoTransfer = (bool[])_hdmaDoTransfer.Clone();
        state.hdmaTerminated = (bool[])_hdmaTerminated.Clone();
    }

    public void SetState(PPUParams state)
    {
        Array.Copy(state.ppuStartFrame, _ppuStartFrame, _ppuStartFrame.Length);
        Array.Copy(state.scrollX, _scrollX, 4);
        Array.Copy(state.scrollY, _scrollY, 4);
        _startScrollXBG1 = state.startScrollX[0];
        _startScrollXBG2 = state.startScrollX[1];
        _startScrollXBG3 = state.startScrollX[2];
        _startScrollXBG4 = state.startScrollX[3];
        _startScrollYBG1 = state.startScrollY[0];
        _startScrollYBG2 = state.startScrollY[1];
        _startScrollYBG3 = state.startScrollY[2];
        _startScrollYBG4 = state.startScrollY[3];
        _vramAddr = state.vramAddr;
        _vramPrefetch = state.vramPrefetch;
        _cgAddr = state.cgAddr;
        _cgLatch = state.cgLatch;
        _oamAddr = state.oamAddr;
        _oamLatch = state.oamLatch;
        _wramAddr = state.wramAddr;
        _nmiFlag = state.nmiFlag;
        _autoreadLine = state.autoreadLine;
        Array.Copy(state.hdmaDoTransfer, _hdmaDoTransfer, 8);
        Array.Copy(state.hdmaTerminated, _hdmaTerminated, 8);
        _curPPUChangeIdx = 0;
    }

    public void DumpPPUData()
    {
        StreamWriter sr = File.CreateText("Dump_PPU.txt");
        for (int i = 0; i < 0x40; i++)
        {
            sr.WriteLine((0x2100 + i).ToString("X4") + ": " + _io[0x100 + i].ToString("X2"));
        }
        DumpBlock(sr, "VRAM", _vram);
        DumpBlock(sr, "CGRAM", _cgram);
        DumpBlock(sr, "OAM", _oam);
        sr.Close();
    }

    private void DumpBlock(StreamWriter sr, string name, byte[] mem)
    {
        sr.WriteLine(name);
        for (int i = 0; i < mem.Length; i += 16)
        {
            sr.Write(i.ToString("X4") + " ");
            for (int j = 0; j < 16 && i + j < mem.Length; ++j)
            {
                sr.Write(mem[i + j].ToString("X2") + " ");
            }
            sr.WriteLine();
        }
    }
}
