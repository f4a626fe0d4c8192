// Stand-in for the console's sound CPU (not rebuilt): it keeps the 64 KB sound RAM, the registers,
// the clock count and the count of audio samples generated. It runs no instructions; with
// --spctrace each clock advance is reported through MasterExecutor.LogSPCTrace.
using System;
using UnityEngine;

public class CPUSPC700 : MonoBehaviour
{
    [Serializable] public class SaveStateSPC700
    {
        public int PC;
        public byte A;
        public byte X;
        public byte Y;
        public byte SP;
        public byte PSW;
        public long clocks;
        public long samplesGenerated;
    }

    private const int kClocksPerSample = 32;

    private MasterExecutor _masterExecutor;
    private byte[] _memory = new byte[64 * 1024];

    private int _pc;
    private byte _a;
    private byte _x;
    private byte _y;
    private byte _sp;
    private byte _psw;
    private long _clocks;
    private long _samplesGenerated;

    public void Initialize(MasterExecutor masterExecutor)
    {
        _masterExecutor = masterExecutor;
    }

    public void ResetCPU()
    {
        // Sound RAM is cleared and no boot ROM is placed at 0xFFC0, where the reset PC points; on
        // the console that ROM is mapped there at reset.
        Array.Clear(_memory, 0, _memory.Length);
        _pc = 0xFFC0;
        _a = 0;
        _x = 0;
        _y = 0;
        _sp = 0xEF;
        _psw = 0x02;
        _clocks = 0;
        _samplesGenerated = 0;
    }

    public byte[] GetSPC700Memory()
    {
        return _memory;
    }

    public int GetPC()
    {
        return _pc;
    }

    public int GetSP()
    {
        return _sp;
    }

    public void RunClocks(int clocks)
    {
        if (_masterExecutor.enableSPCTrace)
        {
            _masterExecutor.LogSPCTrace(_clocks, "PC:" + _pc.ToString("X4") + " A:" + _a.ToString("X2") + " X:" + _x.ToString("X2") + " Y:" + _y.ToString("X2")
                + " SP:" + _sp.ToString("X2") + " PSW:" + _psw.ToString("X2") + " CLK:+" + clocks);
        }
        _clocks += clocks;
    }

    public void UpdateAudioDSP()
    {
        // No samples are made; only the count moves, to clocks / 32 (3200 clocks give 100), and
        // Math.Max keeps it from falling.
        _samplesGenerated = Math.Max(_samplesGenerated, _clocks / kClocksPerSample);
    }

    public void ResetSampleGeneratedPointer()
    {
        _samplesGenerated = _clocks / kClocksPerSample;
    }

    public SaveStateSPC700 GetState()
    {
        SaveStateSPC700 state = new SaveStateSPC700();
        StoreState(state);
        return state;
    }

    public void StoreState(SaveStateSPC700 state)
    {
        state.PC = _pc;
        state.A = _a;
        state.X = _x;
        state.Y = _y;
        state.SP = _sp;
        state.PSW = _psw;
        state.clocks = _clocks;
        state.samplesGenerated = _samplesGenerated;
    }

    public void SetState(SaveStateSPC700 state)
    {
        _pc = state.PC;
        _a = state.A;
        _x = state.X;
        _y = state.Y;
        _sp = state.SP;
        _psw = state.PSW;
        _clocks = state.clocks;
        _samplesGenerated = state.samplesGenerated;
    }
}
