// Stand-in for the console's main CPU (not rebuilt): it keeps the registers, the cycle count, the
// sound-port values and the NMI/IRQ flags, and reads the reset vector through the memory map. Its
// execute calls advance the cycle count to their target without running instructions; with
// --trace each call is reported through MasterExecutor.LogTrace.
using System;
using UnityEngine;

public class CPU65c816 : MonoBehaviour
{
    [Serializable] public class SaveState65816
    {
        public int A;
        public int X;
        public int Y;
        public int SP;
        public int D;
        public int DB;
        public int PB;
        public int PC;
        public byte P;
        public bool emulation;
        public int curCycles;
        public int spcCycle;
        public long totalCycles;
        public bool nmiPending;
        public bool nmiLow;
        public bool irqPending;
        public bool fastROM;
        public byte[] spcPortIn;
        public byte[] spcPortOut;
    }

    private const int kMasterCyclesPerSPCClockX100 = 2097;

    private MasterExecutor _masterExecutor;
    private CPUSPC700 _spc700;
    private SNESPPU _ppu;

    private int _a;
    private int _x;
    private int _y;
    private int _sp;
    private int _d;
    private int _db;
    private int _pb;
    private int _pc;
    private byte _p;
    private bool _emulation;

    private int _curCycles;
    private int _spcCycle;
    private long _totalCycles;
    private int _dramRefreshPos;

    private bool _nmiPending;
    private bool _nmiLow;
    private bool _irqPending;
    private bool _fastROM;

    private byte[] _spcPortIn = new byte[4];
    private byte[] _spcPortOut = new byte[4];

    public void Initialize(MasterExecutor masterExecutor, CPUSPC700 spc700, SNESPPU ppu)
    {
        _masterExecutor = masterExecutor;
        _spc700 = spc700;
        _ppu = ppu;
    }

    public void ResetCPU(RomLoader.RomInfo romInfo, MainMemoryMap memoryMap)
    {
        _a = 0;
        _x = 0;
        _y = 0;
        _sp = 0x01FF;
        _d = 0;
        _db = 0;
        _pb = 0;
        _p = 0x34;
        _emulation = true;
        _pc = memoryMap.ReadMem(0x00FFFC) | (memoryMap.ReadMem(0x00FFFD) << 8);
        _curCycles = 0;
        _spcCycle = 0;
        _totalCycles = 0;
        _nmiPending = false;
        _nmiLow = false;
        _irqPending = false;
        Array.Clear(_spcPortIn, 0, 4);
        // The output ports are written only here and in SetState, so the main side reads 0xAA,
        // 0xBB, 0 and 0 after a reset; on the console, the sound CPU's program changes them as it
        // runs.
        _spcPortOut[0] = 0xAA;
        _spcPortOut[1] = 0xBB;
        _spcPortOut[2] = 0;
        _spcPortOut[3] = 0;
        if (_masterExecutor.enableTraceLog)
        {
            _masterExecutor.LogTrace(_totalCycles, "RESET " + romInfo.cartridgeTitle + " PC=" + _pc.ToString("X4"));
        }
    }

    public void SetROMSpeed(bool fast)
    {
        _fastROM = fast;
    }

    public int GetCurCycles()
    {
        return _curCycles;
    }

    public void ExecuteWRAMRefresh(ref int cur65816Cycle, int lineNo, int dramRefreshPos)
    {
        // The ref cycle count is left unchanged, so a refresh costs no time here; on the console,
        // the work-RAM refresh stalls the main CPU for part of each line.
        _curCycles = cur65816Cycle;
        _dramRefreshPos = dramRefreshPos;
    }

    public void ExecuteInstructionsMainCPU(ref int cur65816Cycle, ref int cyclesElapsed, ref int curSPC700Cycle, int targetCycle, int frameNo, int lineNo)
    {
        _spcCycle = curSPC700Cycle;
        if (cur65816Cycle < targetCycle)
        {
            int delta = targetCycle - cur65816Cycle;
            if (_masterExecutor.enableTraceLog)
            {
                bool refresh = cur65816Cycle <= _dramRefreshPos && targetCycle > _dramRefreshPos;
                _masterExecutor.LogTrace(_totalCycles,
                    _pb.ToString("X2") + _pc.ToString("X4") + " A:" + _a.ToString("X4") + " X:" + _x.ToString("X4") + " Y:" + _y.ToString("X4")
                    + " S:" + _sp.ToString("X4") + " D:" + _d.ToString("X4") + " DB:" + _db.ToString("X2") + " P:" + _p.ToString("X2")
                    + " F:" + frameNo + " V:" + lineNo + " H:" + cur65816Cycle + "-" + targetCycle + (refresh ? " DRAM" : ""));
            }
            cyclesElapsed += delta;
            _totalCycles += delta;
            cur65816Cycle = targetCycle;
        }
        _curCycles = cur65816Cycle;
    }

    public void ExecuteInstructionsSPC700(ref int cur65816Cycle, ref int curSPC700Cycle)
    {
        _curCycles = cur65816Cycle;
        _spcCycle = curSPC700Cycle;
        CatchupSPC700();
        curSPC700Cycle = _spcCycle;
    }

    public void CatchupSPC700()
    {
        int target = _curCycles * 100;
        if (_spcCycle < target)
        {
            int clocks = (target - _spcCycle) / kMasterCyclesPerSPCClockX100;
            if (clocks > 0)
            {
                _spc700.RunClocks(clocks);
                _spcCycle += clocks * kMasterCyclesPerSPCClockX100;
            }
        }
    }

    public void ProcessIRQ(int lineNo, ref int cyclesElapsed, int lastDot)
    {
        byte nmiIrq = _ppu.GetNmiIrqValue();
        int irqH = _ppu.GetIrqHValue();
        bool vIrq = (nmiIrq & 0x20) != 0;
        bool hIrq = (nmiIrq & 0x10) != 0;
        if (vIrq && _ppu.GetIrqVValue() == lineNo && (!hIrq || irqH <= lastDot))
        {
            IRQPending();
        }
        else if (!vIrq && hIrq && irqH <= lastDot)
        {
            IRQPending();
        }
    }

    public void NMIPending()
    {
        // The pending and low flags are only stored; no instruction runs to take the interrupt,
        // and only ResetCPU and SetState change them again.
        _nmiPending = true;
    }

    public void NMILow()
    {
        _nmiLow = true;
    }

    public void ClearNMILow()
    {
        _nmiLow = false;
    }

    public void IRQPending()
    {
        _irqPending = true;
    }

    public byte GetSPCPortf4()
    {
        return _spcPortOut[0];
    }

    public byte GetSPCPortf5()
    {
        return _spcPortOut[1];
    }

    public byte GetSPCPortf6()
    {
        return _spcPortOut[2];
    }

    public byte GetSPCPortf7()
    {
        return _spcPortOut[3];
    }

    public void SetSPCPort2140(byte val)
    {
        // Values written to the input ports are only stored; nothing hands them to the sound CPU,
        // which on the console reads them from its own ports.
        _spcPortIn[0] = val;
    }

    public void SetSPCPort2141(byte val)
    {
        _spcPortIn[1] = val;
    }

    public void SetSPCPort2142(byte val)
    {
        _spcPortIn[2] = val;
    }

    public void SetSPCPort2143(byte val)
    {
        _spcPortIn[3] = val;
    }

    public SaveState65816 GetSaveState()
    {
        SaveState65816 state = new SaveState65816();
        StoreState(state);
        return state;
    }

    public void StoreState(SaveState65816 state)
    {
        state.A = _a;
        state.X = _x;
        state.Y = _y;
        state.SP = _sp;
        state.D = _d;
        state.DB = _db;
        state.PB = _pb;
        state.PC = _pc;
        state.P = _p;
        state.emulation = _emulation;
        state.curCycles = _curCycles;
        state.spcCycle = _spcCycle;
        state.totalCycles = _totalCycles;
        state.nmiPending = _nmiPending;
        state.nmiLow = _nmiLow;
        state.irqPending = _irqPending;
        state.fastROM = _fastROM;
        state.spcPortIn = (byte[])_spcPortIn.Clone();
        state.spcPortOut = (byte[])_spcPortOut.Clone();
    }

    public void SetState(SaveState65816 state)
    {
        _a = state.A;
        _x = state.X;
        _y = state.Y;
        _sp = state.SP;
        _d = state.D;
        _db = state.DB;
        _pb = state.PB;
        _pc = state.PC;
        _p = state.P;
        _emulation = state.emulation;
        _curCycles = state.curCycles;
        _spcCycle = state.spcCycle;
        _totalCycles = state.totalCycles;
        _nmiPending = state.nmiPending;
        _nmiLow = state.nmiLow;
        _irqPending = state.irqPending;
        _fastROM = state.fastROM;
        Array.Copy(state.spcPortIn, _spcPortIn, 4);
        Array.Copy(state.spcPortOut, _spcPortOut, 4);
    }
}
