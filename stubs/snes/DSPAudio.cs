// Stand-in for the console's sound DSP (not rebuilt): it keeps the 128 DSP registers, the eight
// voices with the mod_* values that audio replacement sets, and the paused state. A key-on reads
// the voice's sample from sound RAM and hands it to ZSNESUIInterface.GotAudioStart, so audio
// capture and replacement run on real data. It draws no sound.
using System;
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;

public class DSPAudio : MonoBehaviour
{
    public enum VoiceModState
    {
        None,
        Modify,
        ModifyNoEnv,
        Mute,
    }

    [Serializable] public class VoiceState
    {
        public bool keyedOn;
        public int sampleStart;
        public int loopStart;
        public int pitch;
        public int adsr1;

        public VoiceModState mod_state;
        public int mod_loop_point;
        public short[] mod_wave_data;
        public float mod_wave_pitch;
        public float mod_wave_volume;
        public float mod_wave_brrvolume;
        public float mod_sustain_add;

        public void CopyFrom(VoiceState src)
        {
            keyedOn = src.keyedOn;
            sampleStart = src.sampleStart;
            loopStart = src.loopStart;
            pitch = src.pitch;
            adsr1 = src.adsr1;
            mod_state = src.mod_state;
            mod_loop_point = src.mod_loop_point;
            mod_wave_data = src.mod_wave_data;
            mod_wave_pitch = src.mod_wave_pitch;
            mod_wave_volume = src.mod_wave_volume;
            mod_wave_brrvolume = src.mod_wave_brrvolume;
            mod_sustain_add = src.mod_sustain_add;
        }
    }

    [Serializable] public class SaveStateData
    {
        public byte[] registers;
        public VoiceState[] voices;

        public void Init()
        {
            registers = new byte[128];
            voices = new VoiceState[8];
            for (int i = 0; i < 8; i++)
            {
                voices[i] = new VoiceState();
            }
        }
    }

    private const int kRegKeyOn = 0x4C;
    private const int kRegKeyOff = 0x5C;
    private const int kRegSampleDir = 0x5D;

    public bool paused;

    private byte[] _registers = new byte[128];
    private VoiceState[] _voices = { new VoiceState(), new VoiceState(), new VoiceState(), new VoiceState(), new VoiceState(), new VoiceState(), new VoiceState(), new VoiceState() };
    private Crc32 _crc32 = new Crc32();

    public void GamePaused()
    {
        paused = true;
    }

    public void GameUnpaused()
    {
        paused = false;
    }

    public void SaveData(SaveStateData state)
    {
        Array.Copy(_registers, state.registers, 128);
        for (int i = 0; i < 8; i++)
        {
            state.voices[i].CopyFrom(_voices[i]);
        }
    }

    public void LoadData(SaveStateData state)
    {
        Array.Copy(state.registers, _registers, 128);
        for (int i = 0; i < 8; i++)
        {
            _voices[i].CopyFrom(state.voices[i]);
        }
    }

    public void WriteRegister(int reg, byte val)
    {
        // The mask folds writes to 0x80 through 0xFF onto 0x00 through 0x7F; on the console,
        // writes to those upper addresses are ignored.
        reg &= 0x7F;
        // Registers other than key-on and key-off are only stored; on the console, a write to the
        // end-flags register at 0x7C also clears its bits.
        _registers[reg] = val;
        if (reg == kRegKeyOff)
        {
            for (int i = 0; i < 8; i++)
            {
                if ((val & (1 << i)) != 0)
                {
                    // Key-off clears the voice at once; on the console, it starts the envelope's
                    // release instead.
                    _voices[i].keyedOn = false;
                }
            }
        }
        else if (reg == kRegKeyOn)
        {
            for (int i = 0; i < 8; i++)
            {
                if ((val & (1 << i)) != 0)
                {
                    KeyOn(i);
                }
            }
        }
    }

    private void KeyOn(int channelNo)
    {
        MasterExecutor masterExecutor = MasterExecutor.Instance;
        byte[] memory = masterExecutor.CPUCoreSPC700.GetSPC700Memory();
        byte[] regs = _registers;
        int voiceReg = channelNo << 4;
        int dirEntry = ((regs[kRegSampleDir] << 8) + regs[voiceReg + 4] * 4) & 0xFFFF;

        VoiceState voice = _voices[channelNo];
        voice.keyedOn = true;
        voice.sampleStart = memory[dirEntry] | (memory[(dirEntry + 1) & 0xFFFF] << 8);
        voice.loopStart = memory[(dirEntry + 2) & 0xFFFF] | (memory[(dirEntry + 3) & 0xFFFF] << 8);
        voice.pitch = (regs[voiceReg + 2] | (regs[voiceReg + 3] << 8)) & 0x3FFF;
        voice.adsr1 = regs[voiceReg + 5];
        voice.mod_state = VoiceModState.None;
        voice.mod_wave_data = null;

        masterExecutor.uiInterface.GotAudioStart(voice, channelNo, SampleHash(memory, voice.sampleStart, voice.loopStart), memory,
            voice.sampleStart, voice.loopStart, voice.pitch, voice.adsr1, masterExecutor.CPUCoreSPC700.GetPC(), masterExecutor.CPUCoreSPC700.GetSP());
    }

    private uint2 SampleHash(byte[] memory, int start, int loopStart)
    {
        List<byte> sample = new List<byte>();
        int addr = start;
        for (int block = 0; block < 0x10000 / 9; block++)
        {
            for (int i = 0; i < 9; i++)
            {
                sample.Add(memory[(addr + i) & 0xFFFF]);
            }
            bool isEnd = (memory[addr & 0xFFFF] & 1) != 0;
            addr = (addr + 9) & 0xFFFF;
            if (isEnd)
            {
                break;
            }
        }
        uint crc = _crc32.ComputeChecksum(sample.ToArray());
        return new uint2(crc, (uint)((sample.Count << 16) | ((loopStart - start) & 0xFFFF)));
    }
}
