/*
 * Connects the emulator core to the shared EmuUIInterface. State, rewind, cheat and mod calls go
 * to masterExectutor, and the remaining methods read PPU, colour and audio memory themselves.
 * GetTiles turns the start-of-frame register copy, with changes replayed up to a scan line, into
 * TileData lists. Layers 0-3 are backgrounds, 4 is sprites, 5 is the mode 7 map and 6 is edited
 * project tiles, and each tile carries colours and a CRC of its raw bytes. GotAudioStart receives
 * a voice with its sample hash, pitch and envelope values; it applies replacement samples from mod
 * data and, in capture mode, records new samples' BRR blocks that PlayAudio and PopulateAudio can
 * decode again for preview. CalculateCurSceneData picks the active scene by matching CRCs of
 * 16-colour palette blocks, and that scene then filters audio replacements.
 */
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using Unity.Collections;
using Unity.Mathematics;
using System;
using System.IO;
using System.Runtime.InteropServices;
using UnityEngine.SceneManagement;
using Debug=UnityEngine.Debug;
public class ZSNESUIInterface : EmuUIInterface
{
	/// <summary>
	/// Target of most overrides below; its modData, audioModData, CorePPU and modLoadData are also
	/// read directly here.
	/// </summary>
	public MasterExecutor masterExectutor;
    /// <summary>
    /// Supplies the start-of-frame register copy, per-line register changes, PPU memory, colour
    /// memory and OAM used to build tiles. CGRAM for palette export and scene detection comes from
    /// masterExectutor.CorePPU instead.
    /// </summary>
    public SNESPPU snesPPU;
    public RomLoader romLoader;

    /// <summary>
    /// Scene chosen by SetCurrentScene or CalculateCurSceneData; GotAudioStart matches its name
    /// against scene filters, and ResetGame clears it.
    /// </summary>
    public ModData.SceneData curSceneData { get; set; }
    /// <summary>
    /// Set only by CalculateCurSceneData, which nulls it first, so it is null after a detection
    /// with no match even while curSceneData still holds an earlier scene.
    /// </summary>
    public ModData.SceneData detectedSceneData { get; set; }
    /// <summary>
    /// One checksum instance is shared by tile CRCs, scene palette detection and title lookup.
    /// </summary>
    Crc32 crc32=new Crc32();
   
    public enum UIPress
    {
        Up,
        Down,
        Left,
        Right,
        Escape,
        Enter,
        SaveState,
        SaveStateSelect,
        LoadState,
        BackendEscape,
    }
    public ZSNESAdditionalSaveInfo saveInfo { get; set; }
    [Serializable]
    public class ZSNESAdditionalSaveInfo: AdditionalSaveInfo
    {
    }
    
    public override AdditionalSaveInfo GetEmuSpecificSaveInfo()
    {
        return saveInfo;
    }
    /// <summary>
    /// The cast requires a ZSNESAdditionalSaveInfo; null passes through unchanged.
    /// </summary>
    public override void SetSaveInfo(AdditionalSaveInfo saveInfo)
    {
        this.saveInfo = (ZSNESAdditionalSaveInfo)saveInfo;
    }
    /// <summary>
    /// Reused buffer: GetColorPalettes overwrites and returns this same array on every call, so a
    /// caller that keeps it sees later values.
    /// </summary>
    int[] palettes=new int[256];
    /// <summary>
    /// Builds 256 little-endian 16-bit colour words from consecutive CGRAM byte pairs; e.g. bytes
    /// 0x1F, 0x00 at the start give entry 0 = 0x001F.
    /// </summary>
    public override int[] GetColorPalettes()
    {
        byte[] cgram = masterExectutor.CorePPU.GetCGMemory();
        for (int i = 0; i < 256; i++)
        {
            palettes[i] = cgram[i * 2] + (cgram[i * 2 + 1] << 8);
        }
        return palettes;
    }
    /// <summary>
    /// Splits a 15-bit colour word into three 5-bit fields scaled to 0..1: bits 0-4 red, 5-9 green,
    /// 10-14 blue. E.g. 0x001F is pure red and 0x7C00 pure blue; bit 15 is ignored and alpha stays
    /// 1.
    /// </summary>
    public override Color GetColorFromPalette(int colValue)
    {
        return new Color((colValue & 31) / 31.0f, ((colValue >> 5) & 31) / 31.0f, ((colValue >> 10) & 31) / 31.0f);
    }

    /// <summary>
    /// A missing RomLoader instance counts as no ROM loaded.
    /// </summary>
    public override bool IsRomLoaded()
    {
        if (RomLoader.Instance == null)
            return false;
        return RomLoader.Instance.Loaded();
    }
    public override ModData GetModData()
    {
        return masterExectutor.modData;
    }
    public override ModData GetAudioModData()
    {
        return masterExectutor.audioModData;
    }

    /// <summary>
    /// While set, GotAudioStart records every sample it sees into the mod project.
    /// </summary>
    bool _inCaptureMode = false;
    public override void StartAudioCapture()
    {
        _inCaptureMode = true;
    }
    public override void EndAudioCapture()
    {
        _inCaptureMode = false;
    }
    public override void OnControllerDisconnected()
    {
        masterExectutor.OnControllerDisconnected();
    }
    public override bool IsInAudioCaptureMode()
    {
        return _inCaptureMode;
    }

    /// <summary>
    /// With noDirectoryForSaves the ROM's own folder is used; otherwise a sibling folder named
    /// after the ROM, e.g. /roms/game.sfc gives /roms/game.data.szsnes. The folder is not created
    /// here.
    /// </summary>
    public override string GetSaveDataPathForLoad(string fileName)
    {
        if (MainMenuManager.Instance.mainMenuSettings.noDirectoryForSaves)
        {
            return Path.GetDirectoryName(fileName);
        }
        else
        {
            return Path.Combine(Path.GetDirectoryName(fileName),Path.GetFileNameWithoutExtension(fileName)+".data.szsnes");
        }
    }
    /// <summary>
    /// Same path as the load variant, but the per-ROM folder is created if missing so later writes
    /// into it succeed.
    /// </summary>
    public override string GetSaveDataPathForSave(string fileName)
    {
        if (MainMenuManager.Instance.mainMenuSettings.noDirectoryForSaves)
        {
            return Path.GetDirectoryName(fileName);
        }
        else
        {
            var path=GetSaveDataPathForLoad(fileName);
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            return path;
        }
    }

    /// <summary>
    /// Replacement and capture both key on hash; a game setting with disEnhanceAudio set skips
    /// both.
    /// </summary>
    public void GotAudioStart(DSPAudio.VoiceState voice, int channelNo, uint2 hash, byte[] memory, int memStart, int loopStart, int pitch, int adsr1, int pcvalue, int spvalue)
    {
        if (masterExectutor.mainMenuManager.GetGameSettings() != null)
        {
            if (masterExectutor.mainMenuManager.GetGameSettings().disEnhanceAudio)
            {
                return;
            }
        }

        ModData modData = masterExectutor.modData;
        ModData audioModData = masterExectutor.audioModData;
        // Audio-only mod data takes precedence; without it the general mod data supplies
        // replacements.
        if (audioModData == null)
        {
            audioModData = modData;
        }
        if (audioModData!=null)
        {
            if (audioModData.audioReplaceData != null && audioModData.audioReplaceData.ContainsKey(hash))
            {
                ModData.AudioReplaceData data = audioModData.audioReplaceData[hash];
                // Entries are tried in list order and the first full match is applied. A null or
                // empty filter list means that filter is not checked.
                for (int i = 0; i < data.data.Count; i++)
                {
                    ModData.AudioReplace dataVal = data.data[i];
                    bool matches = pitch >= dataVal.minPitchDet && pitch <= dataVal.maxPitchDet;
                    if (matches && dataVal.adsrFilters != null && dataVal.adsrFilters.Count > 0)
                    {
                        matches = dataVal.adsrFilters.Contains(adsr1);
                    }
                    if (matches && dataVal.spcPCFilters != null && dataVal.spcPCFilters.Count>0)
                    {
                        matches = dataVal.spcPCFilters.Contains(pcvalue);
                    }
                    if (matches && dataVal.spcSPFilters != null && dataVal.spcSPFilters.Count>0)
                    {
                        matches = dataVal.spcSPFilters.Contains(spvalue);
                    }
                    // Scene filters apply only while a scene is set; with no current scene they
                    // are skipped and the entry can still match.
                    if (matches && curSceneData != null && dataVal.sceneFilters != null && dataVal.sceneFilters.Count>0)
                    {
                       matches = dataVal.sceneFilters.Contains(curSceneData.sceneName);
                    }
                    if (matches)
                    {
                        voice.mod_loop_point = dataVal.loopPoint;
                        voice.mod_state = dataVal.disableEnv ? DSPAudio.VoiceModState.ModifyNoEnv : DSPAudio.VoiceModState.Modify;
                        voice.mod_wave_data = dataVal.audioData;
                        // 1.059462 is about the twelfth root of two, so pitchAdj counts semitones,
                        // and dividing sampleRate by 32000 rescales the source rate. E.g. pitchAdj
                        // 12 with sampleRate 32000 gives about 2.0, and pitchAdj 0 with 16000
                        // gives 0.5.
                        voice.mod_wave_pitch = Mathf.Pow(1.059462f, dataVal.pitchAdj) * dataVal.sampleRate/32000.0f;
                        voice.mod_wave_volume = dataVal.volAdj;
                        voice.mod_wave_brrvolume = dataVal.brrVol;
                        // Sustain addition is held within 0..0.95.
                        voice.mod_sustain_add = Mathf.Clamp(dataVal.sustainAdd,0.0f,0.95f);
                        break;
                    }
                }
            }
            // Capture runs after the replacement search, so a replaced sample is still recorded.
            if (_inCaptureMode)
            {
                var modProject = MainMenuManager.Instance.modProject;
                if (modProject != null)
                {
                    if (modProject.audioSources == null)
                    {
                        modProject.audioSources = new Dictionary<uint2, AudioSourceData>();
                    }
                    // Only the first sight of a hash reads its BRR data; later starts just update
                    // the statistics below.
                    if (!modProject.audioSources.ContainsKey(hash))
                    {
                        AudioSourceData at = new AudioSourceData();
                        var brrData = GetBRRData(memory, memStart);
                        // Loop data is read only when the main run ended on a block with the loop
                        // flag, and it is read from loopStart rather than memStart.
                        if (brrData.Item2)
                        {
                            at.brrLoopData = GetBRRData(memory, loopStart).Item1;
                        }
                        at.brrData = brrData.Item1;
                        // Name built from the 64-bit value with x in the high half and y in the
                        // low half; X8 pads to at least 8 hex digits, so a nonzero x makes the
                        // name longer.
                        ulong audioHash = (((ulong)hash.x) << 32) + hash.y;
                        at.audioName = "AUD" + audioHash.ToString("X8");
                        at.lowestPitch = int.MaxValue;
                        // GetBRRData returns null data after reaching its block cap; such samples
                        // are not added, so the statistics block below is skipped for them as
                        // well.
                        if (brrData.Item1 != null)
                        {
                            if (at.brrLoopData != null)
                            {
                                UnityEngine.Debug.Log("FOUND LOOPED SAMPLE: " + (at.brrData.Length).ToString() + " + " + at.brrLoopData.Length.ToString());
                            }
                            else
                            {
                                UnityEngine.Debug.Log("FOUND SAMPLE: " + (at.brrData.Length).ToString());
                            }
                            modProject.audioSources.Add(hash, at);
                        }
                    }
                    // Each distinct pitch, envelope, PC and SP value is kept once, while numPlayed
                    // counts every start.
                    if (modProject.audioSources.ContainsKey(hash))
                    {
                        AudioSourceData at = modProject.audioSources[hash];
                        if (at.pitchesPlayed == null)
                        {
                            at.pitchesPlayed = new List<int>();
                        }
                        if (at.adsr1 == null)
                        {
                            at.adsr1 = new List<int>();
                        }
                        if (at.spcPCValues == null)
                        {
                            at.spcPCValues = new List<int>();
                        }
                        if (!at.spcPCValues.Contains(pcvalue))
                        {
                            at.spcPCValues.Add(pcvalue);
                        }
                        if (at.spcSPValues == null)
                        {
                            at.spcSPValues = new List<int>();
                        }
                        if (!at.spcSPValues.Contains(spvalue))
                        {
                            at.spcSPValues.Add(spvalue);
                        }
                        if (!at.pitchesPlayed.Contains(pitch))
                        {
                            at.pitchesPlayed.Add(pitch);
                        }
                        if (!at.adsr1.Contains(adsr1))
                        {
                            at.adsr1.Add(adsr1);
                        }
                        at.lowestPitch = Mathf.Min(at.lowestPitch, pitch);
                        at.highestPitch = Mathf.Max(at.highestPitch, pitch);
                        at.numPlayed = at.numPlayed + 1;
                        // A muted source overrides any replacement state set above.
                        if (at.muted)
                        {
                            voice.mod_state = DSPAudio.VoiceModState.Mute;
                        }
                    }

                }
            }
        }
    }

    (byte[], bool) GetBRRData(byte[] mem, int addr)
    {
        // Collects 9-byte blocks from addr, wrapping at 64 KB, until a block whose header byte has
        // bit 0 set; bit 1 on that block marks the sample as looping. E.g. an end flag on the
        // third block yields 27 bytes. A run with no end block gives (null, false).
        bool looped = false;
        List<byte> brrData = new List<byte>();
        int blockCount = 0;
        while (true)
        {
            blockCount++;
            // blockCount is incremented before this test, so the 5000th pass breaks before reading
            // and the data is capped at 4999 blocks.
            if (blockCount>=5000)
            {
                break;
            }
            for (int i=0;i<9;i++)
            {
                brrData.Add(mem[(addr+i)&0xFFFF]);
            }
            // The header is the block's first byte, read before addr advances past the block.
            byte flags=mem[addr&0xFFFF];
            addr=(addr+9)&0xFFFF;
            bool isEnd = (flags & 1) != 0;
            bool isLoop = (flags & 2) != 0;
            if (isEnd)
            {
                if (!isLoop)
                    break;
                else
                {
                    looped = true;
                    break;
                }
            }
        }
        if (blockCount>=5000)
        {
            return (null, false);
        }                
        return (brrData.ToArray(), looped);
    }
    /// <summary>
    /// Position within the 16 decoded samples of _audioOutData; starting at 16 forces a decode on
    /// the first output frame.
    /// </summary>
    float _audioDataOfs = 16;
    int[] _audioOutData = new int[16];
    /// <summary>
    /// Filter history carried across blocks; DecodeBRR keeps its last two outputs in indexes 2 and
    /// 3.
    /// </summary>
    int[] _brrBuffer = new int[4];
    AudioSourceData _curAudioPlay = null;
    /// <summary>
    /// 0 plays brrData, 1 repeats brrLoopData without end, and -1 ends playback at the next block
    /// boundary.
    /// </summary>
    int _brrState;
    /// <summary>
    /// Byte offset of the next 9-byte block in whichever array the state selects.
    /// </summary>
    int _brrPtr;
    /// <summary>
    /// Resets position and state so a new sample starts from its first block; the filter history in
    /// _brrBuffer is not cleared.
    /// </summary>
    public override void PlayAudio(AudioSourceData data)
    {
        _curAudioPlay = null;
        _audioDataOfs = 16;
        _brrState = 0;
        _brrPtr = 0;
        _curAudioPlay = data;
    }
    public override void StopAudio()
    {
        _curAudioPlay = null;
    }

    /// <summary>
    /// Fills interleaved frames, writing the same value to channels 0 and 1, so numChannels must be
    /// at least 2. Each frame advances 2/3 of a source sample, so one 16-sample block covers 24
    /// frames. Frames after playback ends are left as they were.
    /// </summary>
    public override void PopulateAudio(float[] data,int numChannels)
    {
        if (_curAudioPlay==null || _brrState<0) return;
        for (int i=0;i<data.Length && _curAudioPlay!=null;i+=numChannels)
        {
            if (_audioDataOfs >= 16)
            {
                switch(_brrState)
                {
                    case 0:
                        DecodeBRR(_curAudioPlay.brrData,_brrPtr,_audioOutData,_brrBuffer);
                        _brrPtr+=9;
                        // After the last main block the pointer rewinds and the state becomes 1 if
                        // loop data exists, else -1; either way this final block still plays.
                        if (_brrPtr>=_curAudioPlay.brrData.Length)
                        {
				            _brrPtr=0;
                            if (_curAudioPlay.brrLoopData==null || _curAudioPlay.brrLoopData.Length==0)
                                _brrState=-1;
                            else
                                _brrState=1;
                        }
                        break;
                    case 1:
                        DecodeBRR(_curAudioPlay.brrLoopData,_brrPtr,_audioOutData,_brrBuffer);
                        _brrPtr+=9;
                        if (_brrPtr>=_curAudioPlay.brrLoopData.Length)
                        {
                            _brrPtr=0;
                        }
                        break;
                    case -1:
                        _curAudioPlay = null;
                        break;
                }
                // Subtracting keeps the fractional part, e.g. 16.33 becomes 0.33, so the step
                // stays even across block boundaries.
                _audioDataOfs -= 16;
            }
            if (_curAudioPlay != null)
            {
                // Scaled so a full-scale 32767 gives about 0.5.
                float outvol = (float)_audioOutData[(int)_audioDataOfs] / 0x8000 * 0.5f;
                data[i + 1] = outvol;
                data[i + 0] = outvol;
                _audioDataOfs += 2f / 3f;
            }
        }
    }
    /// <summary>
    /// Decodes all main blocks, then any loop blocks, into one array of 16 samples per 9-byte
    /// block; e.g. 27 bytes give 48 samples. A brrData length that is not a multiple of 9 returns
    /// null, and loop data with such a length is left out. Filter history carries from the main
    /// data into the loop data.
    /// </summary>
    public int[] GetBRRDecodedData(byte[] brrData,byte[] brrLoopData)
    {
        if ((brrData.Length%9)!=0)
        {
            return null;
        }
        List<int> outSamples = new List<int>();
        // Its own buffers, so that a sample playing through PopulateAudio keeps its state.
        int[] audioOutData = new int[16];
        int[] brrBuffer = new int[4];
        for (int i=0;i<brrData.Length;i+=9)
        {
            DecodeBRR(brrData,i,audioOutData,brrBuffer);
            for (int j=0;j<audioOutData.Length;j++)
            {
                outSamples.Add(audioOutData[j]);
            }
        }
        if (brrLoopData!=null && (brrLoopData.Length%9)==0)
        {
            for (int i=0;i<brrLoopData.Length;i+=9)
            {
                DecodeBRR(brrLoopData,i,audioOutData,brrBuffer);
                for (int j=0;j<audioOutData.Length;j++)
                {
                    outSamples.Add(audioOutData[j]);
                }
            }
        }
        return outSamples.ToArray();
    }

    /// <summary>
    /// Decodes the 9-byte block at address into 16 samples: the header's top nibble is the shift
    /// range and bits 2-3 choose the prediction filter. brr_buffer[2] and [3] carry the two
    /// previous outputs between calls, so blocks must be decoded in order with the same buffer.
    /// </summary>
    public void DecodeBRR(byte[] memory,int address,int[] outSamples,int[] brr_buffer) 
    {
        byte header = memory[address];
        address++;
		int range = (header >> 4) & 0xF;
		int filter = (header >> 2) & 0x3;
		for (int i = 0; i < 16; i++)
		{
			int nib;
			// Even samples take the high nibble and odd ones the low nibble, and the byte advances
			// after each odd sample, so the 8 data bytes give 16 samples.
			if ((i & 1) == 0)
				nib = (memory[address & 0xFFFF] >> 4) & 0xF;
			else
			{
				nib = (memory[address & 0xFFFF]) & 0xF;
				address = (address + 1) & 0xFFFF;
			}

			// Sign-extends the 4-bit value, e.g. 0xF becomes -1 and 0x8 becomes -8.
			if (nib >= 8)
				nib -= 16;

			int sample = nib;
			// E.g. range 12 with nibble 7 gives (7<<12)>>1 = 14336. Ranges 13-15 reduce the nibble
			// to its sign first, giving 0 or -2048.
			if (range <= 12)
				sample = (sample << range) >> 1;
			else
			{
				nib >>= 3;
				sample = (nib << 12) >> 1;
			}

			int prev1 = brr_buffer[2];
			int prev2 = brr_buffer[3];
			int val = 0;
			// Filters 1-3 add fixed fractions of the previous one or two outputs, built from
			// shifts; filter 0 uses the shifted nibble alone.
			switch (filter)
			{
				case 0:
                    val = sample;
                    break;
				case 1:
					val = sample + (prev1 >> 1) + ((-prev1) >> 5);
                    break;
				case 2:
					val = sample + prev1 + ((-prev1*3) >> 6) - (prev2 >> 1) + (prev2 >> 5);
                    break;
				case 3:
					val = sample + prev1 + ((-prev1*13) >> 7) - (prev2 >> 1) + ((prev2*3) >> 5);
                    break;
			}
			// Clamps to the 16-bit range; the doubled value is then cast to short, keeping its low
			// 16 bits, so 14336 becomes 28672 while 20000 becomes -25536.
			if (val > 32767)
				val = 32767;
			if (val < -32768)
				val = -32768;
			val = (short)(val << 1);
			// History shifts before the new value is stored, so index 2 always holds the newest
			// output and index 3 the one before it.
			brr_buffer[3] = brr_buffer[2];
			brr_buffer[2] = val;
            outSamples[i] = val;
		}
    }
    public override void ContinueGame()
	{
        masterExectutor.ReturnToGame();
	}
    public override bool IsGameRunning()
    {
        return masterExectutor.IsExecuting();
    }

	/// <summary>
	/// Clears the sprite accumulation and turns it off for the new game.
	/// </summary>
	public override void LoadNewGame()
	{
        spriteAccTiles = new List<TileData>();
        crcAcc = new HashSet<uint>();
        accUsedPos = new HashSet<(int, int)>();
        spriteAccOn = false;
	}

	public override void ResetGame()
	{
        // The scene is cleared before the core reset, so detection or SetCurrentScene must choose
        // one again.
        curSceneData=null;
        masterExectutor.Reset();
	}

	public override void SaveState(string slotPostfix = "")
	{
        masterExectutor.SaveState(slotPostfix);
	}

	public override void LoadState(string slotPostfix = "")
	{
        masterExectutor.LoadState(slotPostfix);
	}

    public override void LoadStateFilename(string filename)
    {
        masterExectutor.LoadStateFilename(filename);
    }

    public override void SetupSaveFrames(MainMenuManager manager)
    {
        masterExectutor.SetupSaveFrames(manager);
    }
	public override List<List<MemoryState>> GetHistorySaveSlots(ref float timeElapsed)
	{
		return masterExectutor.GetHistorySlots(ref timeElapsed);
	}

    public override int GetNumRewindFrames()
    {
        return masterExectutor.GetNumRewindFrames();
    }
    public override Texture GetRewindPreviewFrame(int frameNo)
    {
        return masterExectutor.GetRewindFrame(frameNo);
    }

	public override void LoadRewindFrame(int frameNo)
	{
		masterExectutor.LoadRewindFrame(frameNo);
	}
	public override void LoadHistoryFrame(MemoryState memState)
	{
		masterExectutor.LoadHistoryFrame(memState);
	}

    public override Texture GetHistoryPreviewFrame(int frameNo)
    {
        return null;
    }

	public override void RefreshVisuals()
    {
        masterExectutor.RefreshVisuals();
    }

    public override void RefreshVisualsWithNoLighting()
    {
        masterExectutor.RefreshVisualsNoLighting();
    }

    /// <summary>
    /// Setup runs on new mod data before the core refreshes from it; passing null clears the data
    /// without a refresh.
    /// </summary>
    public override void SetModData(ModData modData)
    {
        masterExectutor.modData = modData;
        if (modData!=null)
        {
            modData.Setup();
            masterExectutor.RefreshModData();
        }

    }

    public override void SetAudioModData(ModData modData)
    {
        masterExectutor.audioModData = modData;
    }

    public override void RefreshModData()
    {
        masterExectutor.RefreshModData();
    }

    /// <summary>
    /// Turns a 9-character code with '-' at index 4 into 8 hex digits. Each character maps through
    /// the substitution below and the '-' maps to nothing. The first two digits are the value and
    /// the next six a 24-bit address whose bits are reordered. The result is the address followed
    /// by the value; any other input is returned unchanged.
    /// </summary>
    public override string ConvertCheatCode(string c)
    {
        if (c.Length==9 && c[4]=='-')
        {
            c=c.ToUpper();
            string cc="";
            for (int i=0;i<9;i++)
            {
                if (c[i]=='D') cc+="0";
                if (c[i]=='F') cc+="1";
                if (c[i]=='4') cc+="2";
                if (c[i]=='7') cc+="3";
                if (c[i]=='0') cc+="4";
                if (c[i]=='9') cc+="5";
                if (c[i]=='1') cc+="6";
                if (c[i]=='5') cc+="7";
                if (c[i]=='6') cc+="8";
                if (c[i]=='B') cc+="9";
                if (c[i]=='C') cc+="A";
                if (c[i]=='8') cc+="B";
                if (c[i]=='A') cc+="C";
                if (c[i]=='2') cc+="D";
                if (c[i]=='3') cc+="E";
                if (c[i]=='E') cc+="F";
            }
            string valueHex = cc.Substring(0,2);
            string addressHex = cc.Substring(2,6);
            int num=Convert.ToInt32(addressHex,16);
            // Input bit 23-i moves to bit 23-bitsOrder[i]; e.g. i=0 sends bit 23 to bit 15, and
            // i=10 sends bit 13 to bit 23.
            int[] bitsOrder={8,9,10,11,16,17,18,19,14,15,0,1,2,3,20,21,22,23,4,5,6,7,12,13};
            int newVal=0;
            for (int i=0;i<24;i++)
            {
                newVal+=((num>>(23-i))&1)<<(23-bitsOrder[i]);
            }
            // X6 keeps the 24-bit address at six digits, so the result is the address digits
            // followed by the two value digits.
            addressHex=newVal.ToString("X6");
            cc=addressHex+valueHex;
            return cc;
        }
        return c;
    }

    /// <summary>
    /// Starts from an empty list, then prefers the JSON .zcht in the save folder and falls back to
    /// importing a .cht beside the ROM. E.g. /roms/game.sfc looks for
    /// /roms/game.data.szsnes/game.zcht, then /roms/game.cht. The menu refresh runs only when ROM
    /// info exists.
    /// </summary>
    public override void LoadCheatCodes()
    {
        cheatCodes=new List<CheatCode>();
        if (RomLoader.Instance!=null && RomLoader.Instance.romInfo!=null)
        {
            string romlocation=Path.GetDirectoryName(RomLoader.Instance.romInfo.filename)+"/"+Path.GetFileNameWithoutExtension(RomLoader.Instance.romInfo.filename);
            string filename=GetSaveDataPathForLoad(RomLoader.Instance.romInfo.filename)+"/"+Path.GetFileNameWithoutExtension(RomLoader.Instance.romInfo.filename);
            string filenameROMLoc=romlocation+".cht";
            filename+=".zcht";
            if (File.Exists(filename))
            {
                CheatCodeList list=JsonUtility.FromJson<CheatCodeList>(File.ReadAllText(filename));
                cheatCodes=list.codes;
            }
            else if (File.Exists(filenameROMLoc))
            {
                ImportCheatCodes(filenameROMLoc);
            }
            MainMenuManager.Instance.CheatCodeRefresh();
        }
    }

    /// <summary>
    /// Picks a parser from the file's first bytes and passes each description and code to AddCode.
    /// The test on both the first and sixth bytes must come before the later single 'c' test, or
    /// those files would go to the name:/code: parser.
    /// </summary>
    public override void ImportCheatCodes(string importName)
    {
        byte[] data=File.ReadAllBytes(importName);
        if (data[0]=='c' && data[5]=='s')
        {
            Debug.Log("Retroarch .cht  Format Detected.");
            string[] lines=File.ReadAllLines(importName);
            string desc="";
            for (int i=1;i<lines.Length;i++)
            {
                string l = lines[i];
                if (l.StartsWith("cheat"))
                {
                    if (l.Length>10)
                    {
                        string[] parts = l.Split('_',2);
                        if (parts.Length>1)
                        {
                            l = parts[1];
                            if (l.StartsWith("desc = "))
                            {
                                l = l.Substring(("desc = ").Length);
                                l = l.Replace("\"","");
                                desc=l;
                            }
                            else if (l.StartsWith("code = "))
                            {
                                l = l.Substring(("code = ").Length);
                                l = l.Replace("\"","");
                                // Codes joined by '+' become separate entries that share the same
                                // description.
                                if (l.Contains("+"))
                                {
                                    string[] parts1 = l.Split('+');
                                    foreach (var p in parts1)
                                    {
                                        if (!string.IsNullOrEmpty(p))
                                        {
                                            AddCode(desc,p.Trim());                                            
                                        }
                                    }
                                }
                                else
                                {
                                    AddCode(desc,l);
                                }
                            }
                        }
                    }
                }
            }
        }
        else if (data[0]==34)
        {
            // A leading double quote selects comma-separated lines: field 1 is the code and the
            // fields from 2 on are rejoined with commas as the description. E.g. "1","ABCD","Max,
            // lives" gives code ABCD and description Max, lives; lines with fewer than three
            // fields are skipped.
            Debug.Log("BSNES .cht  Format #1 Detected.");

            string[] lines=File.ReadAllLines(importName);
            foreach (var l in lines)
            {
                string l2=l.Trim();
                string[] parts = l2.Split(',');
                if (parts.Length>2)
                {
                    string c=parts[1];
                    c=c.Replace("\"","");
                    string d = "";
                    for (int i=2;i<parts.Length;i++)
                    {
                        if (i>2)
                            d+=",";
                        d+=parts[i].Replace("\"","");
                    }
                    AddCode(d,c);
                }
            }

        }
        else if (data[0]=='<')
        {
            // A description element sets the current description, with CDATA markers removed, and
            // each following code element is added under it; code elements before any description
            // are dropped. 13 and 6 are the lengths of the two opening tags.
            Debug.Log("BSNES .cht  Format #2 Detected.");

            string[] lines=File.ReadAllLines(importName);
            string desc="";
            foreach (var l in lines)
            {
                string l2=l.Trim();
                if (l2.StartsWith("<description>"))
                {
                    int idx = l2.IndexOf("<description>");
                    int idx2 = l2.IndexOf("</description>");
                    if (idx2>0)
                    {
                        desc = l2.Substring(idx+13,idx2-idx-13);
                        desc=desc.Replace("<![CDATA[","");
                        desc=desc.Replace("]]>","");
                    }
                }
                else if (l2.StartsWith("<code>"))
                {
                    int idx = l2.IndexOf("<code>");
                    int idx2 = l2.IndexOf("</code>");
                    if (idx2>0 && !string.IsNullOrEmpty(desc))
                    {
                        string code = l2.Substring(idx+6,idx2-idx-6);
                        AddCode(desc,code);
                    }
                }
            }

        }
        else if (data[0]=='c')
        {
            // name: lines set the description for later code: lines, and '=' is removed from
            // codes, e.g. code: 7E1234=56 gives 7E123456.
            Debug.Log("SNES9x .cht  Format Detected.");
            string[] lines=File.ReadAllLines(importName);
            string name="";
            foreach (var l in lines)
            {
                string l2=l.Trim();
                if (l2.StartsWith("name: "))
                {
                    name=l2.Replace("name: ","");
                }
                else if (l2.StartsWith("code: "))
                {
                    string code=l2.Replace("code: ","");
                    code=code.Replace("=","");
                    AddCode(name,code);
                }
            }
        }
        else
        {
            Debug.Log("ZSNES .cht Format Detected.");
            // 28-byte records: the code in bytes 1-4, the description in bytes 8-27, zero-padded.
            int pos = 0;
            // A trailing fragment shorter than 28 bytes is ignored.
            while (data.Length>=(pos+28))
            {
                string code = "";
                // Bytes 4 down to 1 become hex in that order, e.g. record bytes 01 02 03 04 give
                // 04030201.
                code = data[pos+4].ToString("X2");
                code += data[pos+3].ToString("X2");
                code += data[pos+2].ToString("X2");
                code += data[pos+1].ToString("X2");
                pos+=8;
                string desc = "";
                while (desc.Length<20 && data[pos]!=0)
                {
                    desc+=((char)(data[pos])).ToString();
                    pos++;
                }
                // Skips the rest of the 20-byte description field, whether it ended at a zero or
                // after 20 characters, landing on the next record.
                pos+=20-desc.Length;
                AddCode(desc,code);
            }
        }
    }
    public override void ApplyCheatCodes()
    {
        masterExectutor.ApplyCheatCodes();
    }

    /// <summary>
    /// Reads 21 bytes at offset 32704 as the title, 32768 further on when romLoader.IsHiROM reports
    /// true. Null data or data under 32 KB gives an empty string. Each byte becomes one char, with
    /// no trimming.
    /// </summary>
    public override string GetGameTitle(byte[] data)
    {
        if (data==null)
        {
            return "";
        }
        if (data.Length <32768)
            return "";
        int headerOfs = romLoader.IsHiROM(data) ? 32768 : 0;
        string title = "";
        for (int i=0;i<21;i++)
        {
            title += ((char)(data[headerOfs+32704+i])).ToString();
        }
        
        return title;
    }
    public override string GetGameInfo(byte[] data)
    {
        if (data==null)
        {
            return "";
        }
        if (data.Length <32768)
            return "";
        // Uses the same header base as GetGameTitle. Sizes are powers of two of their bytes, e.g.
        // a size byte of 10 prints 1024K, and a RAM byte of 0 prints 0K. Country, developer and
        // version print as raw numbers, and the coprocessor is the second item of GetROMType.
        int headerOfs = romLoader.IsHiROM(data) ? 32768 : 0;
        int romSize = 1<<(data[headerOfs+32727]);
        int ramSize = data[headerOfs+32728]==0 ? 0 : 1<<(data[headerOfs+32728]);
        int country = (data[headerOfs+32729]);
        int developerID = (data[headerOfs+32730]);
        int versionNo = (data[headerOfs+32731]);
        (RomLoader.ROMType, RomLoader.COProcessorType) t = romLoader.GetROMType(data,headerOfs);
        return "ROM:"+romSize+"K RAM:"+ramSize+"K\nCountry:"+country+" DevID: "+developerID+"\nRomVer:"+versionNo+" CoProc:"+t.Item2;
    }
    /// <summary>
    /// Hashes the header title, read as in GetGameTitle, and looks for that CRC in the titleCRC
    /// lists of both mod and audio mod info; the first hit returns true.
    /// </summary>
    public override bool HasEnhancement(byte[] data)
    {
        if (data==null)
        {
            return false;
        }
        if (data.Length <32768)
            return false;

        int headerOfs = romLoader.IsHiROM(data) ? 32768 : 0;
        string title = "";
        for (int i=0;i<21;i++)
        {
            title += ((char)(data[headerOfs+32704+i])).ToString();
        }
        // Bytes from 0x80 up become two-byte UTF-8 sequences here, so stored title CRCs must come
        // from the same byte-to-char-to-UTF-8 conversion to match.
        byte[] titleBytes = System.Text.Encoding.UTF8.GetBytes(title);        
        uint crcTitle = crc32.ComputeChecksum(titleBytes);
        foreach (var i in masterExectutor.modLoadData.modInfo)
        {
            foreach (var j in i.titleCRC)
            {
                if (j == crcTitle)
                {
                    Debug.Log("FOUND!");
                    return true;
                }
            }
        }
        foreach (var i in masterExectutor.modLoadData.audioModInfo)
        {
            foreach (var j in i.titleCRC)
            {
                if (j == crcTitle)
                {
                    Debug.Log("FOUND!");
                    return true;
                }
            }
        }
        return false;
    }
    /// <summary>
    /// Formats played seconds as hh:mm:ss, e.g. 3725 seconds gives 01:02:05; with no game-specific
    /// record the result is empty.
    /// </summary>
    public override string GetGameStats(string filename)
    {
        var gameSpecificData = mainMenuManager.GetGameSpecificSave(filename);
        if (gameSpecificData != null)
        {
            TimeSpan t = TimeSpan.FromSeconds((int)gameSpecificData.playedSeconds);
            string playTime = string.Format("{0:D2}:{1:D2}:{2:D2}",
                t.Hours,
                t.Minutes,
                t.Seconds);
            return "Play Time: " + playTime + "\nTimes Loaded: " + gameSpecificData.timesLoaded;
        }
        return "";
    }
    /// <summary>
    /// Opens &lt;save folder&gt;/&lt;ROM name&gt;.szst-last, deserializes it with the save-state
    /// binder and decodes its screenshot bytes. A missing file, an empty screenshot, an image
    /// LoadImage rejects or any exception gives null.
    /// </summary>
    public override Texture GetLoadImage(string filename)
    {
        try
        {
            string path = GetSaveDataPathForLoad(filename)+"/"+Path.GetFileNameWithoutExtension(filename);
            path+=".szst-last";
            if (File.Exists(path))
            {
                using FileStream file = File.Open(path,FileMode.Open);
                BinaryFormatter binaryFormatter = new BinaryFormatter { Binder = new MasterExecutor.SaveStateBinder() };
                MasterExecutor.SaveStateMaster state=(MasterExecutor.SaveStateMaster)binaryFormatter.Deserialize(file);
                file.Close();
                if (state.screenshot!=null && state.screenshot.Length>0)
                {
                    // LoadImage resizes the texture to the decoded image, so the initial 2x2 size
                    // does not matter.
                    Texture2D image = new Texture2D(2,2);
                    if (image.LoadImage(state.screenshot))
                    {
                        return image;
                    }
                }
            }
        }
        catch
        {
        }
        return null;
    }
    /// <summary>
    /// A fresh instance; ZSNESAdditionalSaveInfo adds no members of its own.
    /// </summary>
    public override void SetDefaultSaveInfo()
    {
        saveInfo = new ZSNESAdditionalSaveInfo();
    }
    public ZSNESAdditionalSaveInfo GetSaveInfo()
    {
        return saveInfo;
    }

    bool spriteAccOn = false;
    /// <summary>
    /// Turning on clears the accumulated tiles, CRCs and positions; turning off keeps them, and
    /// asking for the current state does nothing.
    /// </summary>
    public override void SetSpriteAcc(bool turnOn)
    {
        if (turnOn==spriteAccOn)
            return;
        if (turnOn)
        {
            spriteAccTiles = new List<TileData>();
            crcAcc = new HashSet<uint>();
            accUsedPos = new HashSet<(int,int)>();
            spriteAccOn = true;
        }
        else
        {
            spriteAccOn = false;
        }
    }
    /// <summary>
    /// Adds the current frame's sprites to the accumulation, skipping tiles whose CRC was seen
    /// before; cells taken in earlier calls stay reserved.
    /// </summary>
    public override void LogSpriteAccIfOn()
    {
        if (spriteAccOn)
        {
            GenSprites(spriteAccTiles,accUsedPos,true);
        }
    }

    /// <summary>
    /// Bits per pixel for each layer, indexed by the mode number bgmode &amp; 7. Only 2, 4 and 8
    /// have decoders below, so other entries leave that layer without tiles in that mode.
    /// </summary>
    int[] bg1NoBits={2,4,4,8,8,4,4,7,7,7};
    int[] bg2NoBits={2,4,4,4,2,2,0,0,0,0};
    int[] bg3NoBits={2,2,0,0,0,0,0,0,0,0};
    int[] bg4NoBits={2,0,0,0,0,0,0,0,0,0};
    /// <summary>
    /// While accumulation is on, GetTiles returns this list itself for layer 4, not a copy.
    /// </summary>
    List<TileData> spriteAccTiles = new List<TileData>();
    HashSet<uint> crcAcc = new HashSet<uint>();
    HashSet<(int,int)> accUsedPos = new HashSet<(int, int)>();
    /// <summary>
    /// Layers 4, 5 and 6 go to the sprite, mode 7 and project-tile builders. Layers 0-3 build a
    /// 40x30 window of tiles around camPos from the start-of-frame registers, with changes up to
    /// lineNo applied.
    /// </summary>
    public override List<TileData> GetTiles(int bgNo,Vector3 camPos,int lineNo)
    {
        List<TileData> tiles = new List<TileData>();
        if (bgNo==4)
        {
            if (spriteAccOn)
            {
                return spriteAccTiles;
            }

            // A fresh position set per call, so this frame's sprites are placed independently of
            // earlier frames.
            HashSet<(int, int)> usedPos=new HashSet<(int, int)>();
            GenSprites(tiles,usedPos);
            return tiles;
        }
        if (bgNo==5)
        {
            GenMode7(tiles,camPos);
            return tiles;
        }
        if (bgNo==6)
        {
            GenModTiles(tiles);
            return tiles;
        }
        int tileBase=0;
        int[] nobits = bg1NoBits;
        int startScrollX=0;
        int startScrollY=0;
        switch(bgNo)
        {
            case 0:
                // A 4-bit field shifted by 13, e.g. 2 gives a tile base of 0x4000; layers 0 and 2
                // use the low nibble and 1 and 3 the high one.
                tileBase=(snesPPU._ppuStartFrame[0x0b]&0x0f)<<13;
                nobits=bg1NoBits;
                startScrollX=snesPPU._startScrollXBG1;
                startScrollY=snesPPU._startScrollYBG1;
                break;
            case 1:
                tileBase=(snesPPU._ppuStartFrame[0x0b]&0xf0)>>4<<13;
                nobits=bg2NoBits;
                startScrollX=snesPPU._startScrollXBG2;
                startScrollY=snesPPU._startScrollYBG2;
                break;
            case 2:
                tileBase=(snesPPU._ppuStartFrame[0x0c]&0x0f)<<13;
                nobits=bg3NoBits;
                startScrollX=snesPPU._startScrollXBG3;
                startScrollY=snesPPU._startScrollYBG3;
                break;
            case 3:
                tileBase=(snesPPU._ppuStartFrame[0x0c]&0xf0)>>4<<13;
                nobits=bg4NoBits;
                startScrollX=snesPPU._startScrollXBG4;
                startScrollY=snesPPU._startScrollYBG4;
                break;
        }
        int ppuChangeIdx = 0;
        byte bgsc=snesPPU._ppuStartFrame[7+bgNo];
        byte bgmode = snesPPU._ppuStartFrame[0x05];
        
        // Replays recorded register writes in order up to and including lineNo, each one
        // overriding the value before it, so the layer reflects its state at that line.
        while (ppuChangeIdx < snesPPU._curPPUChangeIdx && snesPPU._ppuLineChanges[ppuChangeIdx].lineNo <= lineNo)
        {
            switch(snesPPU._ppuLineChanges[ppuChangeIdx].address)
            {
                case 0x2105:
                    bgmode = snesPPU._ppuLineChanges[ppuChangeIdx].val;
                    break;
                case 0x2107:
                case 0x2108:
                case 0x2109:
                case 0x210A:
                    // Four addresses share this case; only the one at 0x2107 plus bgNo belongs to
                    // this layer.
                    if (snesPPU._ppuLineChanges[ppuChangeIdx].address == 0x2107+bgNo)
                    {
                        bgsc=snesPPU._ppuLineChanges[ppuChangeIdx].val;
                    }
                    break;
                case 0x210B:
                    if (bgNo==0)
                    {
                        tileBase=(snesPPU._ppuLineChanges[ppuChangeIdx].val&0x0f)<<13;
                    }
                    if (bgNo==1)
                    {
                        tileBase=(snesPPU._ppuLineChanges[ppuChangeIdx].val&0xf0)>>4<<13;
                    }
                    break;
                case 0x210C:
                    if (bgNo==2)
                    {
                        tileBase=(snesPPU._ppuLineChanges[ppuChangeIdx].val&0x0f)<<13;
                    }
                    if (bgNo==3)
                    {
                        tileBase=(snesPPU._ppuLineChanges[ppuChangeIdx].val&0xf0)>>4<<13;
                    }
                    break;
                case 0x210D:
                    if (bgNo==0)
                    {
                        // Each write shifts the old value down a byte and puts the new byte on
                        // top. Writing 0x34 then 0x12 ends with 0x1234 once the earlier high byte
                        // has been shifted out.
                        startScrollX=((startScrollX>>8)+(snesPPU._ppuLineChanges[ppuChangeIdx].val<<8))&0xffff;
                    }
                    break;
                case 0x210E:
                    if (bgNo==0)
                    {
                        startScrollY=((startScrollY>>8)+(snesPPU._ppuLineChanges[ppuChangeIdx].val<<8))&0xffff;
                    }
                    break;            
                case 0x210F:
                    if (bgNo==1)
                    {
                        startScrollX=((startScrollX>>8)+(snesPPU._ppuLineChanges[ppuChangeIdx].val<<8))&0xffff;
                    }
                    break;
                case 0x2110:
                    if (bgNo==1)
                    {
                        startScrollY=((startScrollY>>8)+(snesPPU._ppuLineChanges[ppuChangeIdx].val<<8))&0xffff;
                    }
                    break;
                case 0x2111:
                    if (bgNo==2)
                    {
                        startScrollX=((startScrollX>>8)+(snesPPU._ppuLineChanges[ppuChangeIdx].val<<8))&0xffff;
                    }
                    break;
                case 0x2112:
                    if (bgNo==2)
                    {
                        startScrollY=((startScrollY>>8)+(snesPPU._ppuLineChanges[ppuChangeIdx].val<<8))&0xffff;
                    }
                    break;
                case 0x2113:
                    if (bgNo==3)
                    {
                        startScrollX=((startScrollX>>8)+(snesPPU._ppuLineChanges[ppuChangeIdx].val<<8))&0xffff;
                    }
                    break;
                case 0x2114:
                    if (bgNo==3)
                    {
                        startScrollY=((startScrollY>>8)+(snesPPU._ppuLineChanges[ppuChangeIdx].val<<8))&0xffff;
                    }
                    break;
            }
            ppuChangeIdx++;
        }

        int bgmodeno=bgmode&7;
        // The top six bits of the screen byte give the map base, e.g. 0x04 gives 0x800; bits 0 and
        // 1 choose extra map pages in GetTileAddress.
        int tilemapBase = (bgsc & 0xfc) << 9;
        int scrW = 40-0;
        int scrH = 30-0;
        // E.g. camPos.x = 0 gives FloorToInt(-0.5) - 20 = -21, so tx runs -21..18. startTileX adds
        // scroll/8 plus 20, so map columns start one cell left of the scrolled origin.
        int scrPX = Mathf.FloorToInt(camPos.x - 0.5f) - scrW / 2;
        int scrPY = -Mathf.FloorToInt(camPos.y - 0.5f) - scrH / 2;
        int startTileX = (startScrollX + 0)/8 + scrW/2;
        int startTileY = startScrollY/8 + scrH/2;


        byte[] mem=snesPPU.GetPPUMemory();

        int bitsPerPixel=nobits[bgmodeno];
        int colorsPerPalette=1<<bitsPerPixel;
        // Set when this layer's bit, counted from bit 4 of the mode byte, is on; map cells then
        // cover 2x2 tiles.
        int tbit=(bgmode>>(4+bgNo))&1;
        int pofs=0;
        // In mode 0 each layer draws from its own 32-colour slice of CGRAM.
        if (bgmodeno==0)
            pofs=32*bgNo;
        for (int tx = scrPX; tx < scrPX+scrW; tx++)
        {
            for (int ty = scrPY; ty < scrPY+scrH; ty++)
            {
                int ntx = startTileX + tx;
                int nty = startTileY + ty;
                Vector3 pos = new Vector3(tx,-ty,0);
                pos = pos+new Vector3(-0.5f,-0.5f,0);
                int entryAddr = tilemapBase + GetTileAddress(ntx,nty,bgsc,(byte)tbit);
                byte lowbyte = mem[entryAddr&0xffff];
                byte highbyte = mem[(entryAddr+1)&0xffff];
                int tile = lowbyte + (highbyte<<8);
                int tilenum = tile & 1023;
                
                // For 2x2 cells the sub-tile comes from position parity: +1 for the right column
                // and +16 for the bottom row, each swapped when bit 0x4000 or 0x8000 of the entry
                // is set.
                if (tbit>0)
                {
                    var modx=ntx&1;
                    var mody=nty&1;
                    if ((tile&(0x4000))==0)
                    {
                        if (modx!=0)
                            tilenum++;
                    }
                    else
                    {
                        if (modx==0)
                            tilenum++;
                    }
                    
                    if ((tile&(0x8000))==0)
                    {
                        if (mody!=0)
                            tilenum+=16;
                    }
                    else
                    {
                        if (mody==0)
                            tilenum+=16;
                    }
                }
                // + binds before &, so the whole sum is wrapped to 64 KB; e.g. tile 5 at 4 bits
                // per pixel lies 5*32 = 160 bytes past tileBase.
                int tileadd=(tilenum&1023)*8*bitsPerPixel+tileBase&0xffff;
                // Entry bits 10-12 choose the palette, e.g. palette 3 with 16 colours starts at
                // colour 48, plus the mode 0 offset.
                int palid = ((tile&(0x1c00))>>10)*colorsPerPalette + pofs;
                TileData td = null;
                switch(colorsPerPalette)
                {
                    case 4:
                        td=GenTileData2bpp(tileadd,palid,pos);
                        break;
                    case 16:
                        td=GenTileData4bpp(tileadd,palid,pos);
                        break;
                    case 256:
                        td=GenTileData8bpp(tileadd,palid,pos);
                        break;
                }
                if (td!=null)
                {
                    // Scale is +1 on an axis whose flip bit is set and -1 otherwise.
                    td.scale = new Vector3((tile&(0x4000))!=0 ? 1 : -1,((tile & (0x8000)) != 0) ? 1 : -1,1);
                    tiles.Add(td);
                }
            }
        }
        return tiles;
    }
    /// <summary>
    /// Lays out the project's edited tiles in rows of 20 starting at (-10, 10), left to right and
    /// then downward. Colours come from each pixel record, and each tile keeps its stored CRC.
    /// </summary>
    void GenModTiles(List<TileData> tiles)
    {
        ModProjectData projectData = GetProjectData();
        int startX=-10;
        int startY=10;
        foreach (var d in projectData.tileEditSourceData)
        {
            Vector3 pos=new Vector3(startX-0.5f,startY-0.5f,0);
            Color[] tileData=new Color[d.Value.pixelData.Length];
            int[] tileCols=new int[d.Value.pixelData.Length];
            for (int i=0;i<d.Value.pixelData.Length;i++)
            {
                PixelData pi = d.Value.pixelData[i];
                tileData[i]=new Color(pi.r,pi.g,pi.b,pi.a);
                tileCols[i]=pi.colVal;
            }
            TileData td = new TileData();
            td.centerPos=pos;
            td.tileRes=8;
            td.tiles=tileData;
            td.tilesPal=tileData;
            td.tilesInt=tileCols;
            td.colIdx=null;
            td.crcValue=d.Value.crcValue;
            td.scale=new Vector3(1,1,1);
            tiles.Add(td);
            startX++;
            if (startX>=10)
            {
                startX=-10;
                startY--;
            }
        }
    }
    /// <summary>
    /// Shows a 48x32 block of the 128x128 map, cells 40..87 across and 48..79 down, shifted by the
    /// rounded camera position and wrapping at 128. E.g. camPos.x 10.2 gives addX 10, so x 40 reads
    /// map column 50 and sits at -14.5.
    /// </summary>
    void GenMode7(List<TileData> tiles,Vector3 camPos)
    {
        byte[] mem=snesPPU.GetPPUMemory();
        int cutOffX=40;
        int cutOffY=48;
        int addX=(int)(camPos.x+0.5f);
        int addY=(int)(camPos.y+0.5f);
        for (int x=cutOffX;x<128-cutOffX;x++)
        {
            for (int y=cutOffY;y<128-cutOffY;y++)
            {
                int prx=(x+addX)&127;
                int pry=(y+addY)&127;
                int tileNum = 0;
                // Map entries are the even bytes; GenTileDataMode7 reads pixel data from the odd
                // ones.
                tileNum=mem[(prx+pry*128)*2];
			
                Vector3 pos=new Vector3(x-64-0.5f+addX,y-64-0.5f+addY,0);
                TileData td = GenTileDataMode7(tileNum,pos);
                if (td!=null)
                {
                    td.scale=new Vector3(1,1,1);
                    tiles.Add(td);
                }
            }
        }
    }
    /// <summary>
    /// Walks all 128 sprite entries from the one given by the priority rotation value, builds 4-bit
    /// tiles for every on-screen cell and places each in a free grid cell. With noDuplicateCRC,
    /// tiles whose CRC is already accumulated are left out.
    /// </summary>
    void GenSprites(List<TileData> tiles,HashSet<(int,int)> usedPos, bool noDuplicateCRC = false)
    {
        byte sizeinfo=snesPPU.GetIORegisters()[0x101];
        // Bits 5-7 choose small and large sizes from the objsize tables. Bits 3-4 plus one,
        // shifted by 13, give the second name table offset, e.g. 0 gives 0x2000, and bits 0-1
        // shifted by 14 give the base.
        int objsize=sizeinfo>>5&7;
        int objaofs = (sizeinfo>>3&3)+1<<13;
        int objax = objsizeAX[objsize];
        int objay = objsizeAY[objsize];
        int objbx = objsizeBX[objsize];
        int objby = objsizeBY[objsize];
        int objbaseaddr=(sizeinfo&3)<<14;
        byte[] mem=snesPPU.GetStartFrameOAMMemory();
        int spriteStart = snesPPU.GetOAMPriority()>>1;
        for (int i=0;i<128;i++)
        {
            int sprvalx = mem[spriteStart*4+0];
            int sprvaly = mem[spriteStart*4+1]+1;
            int sprname = mem[spriteStart*4+2];
            int sprflags = mem[spriteStart*4+3];
            int sprpri = (sprflags&0x30)>>4;
            bool hflip = (sprflags&0x40)!=0;
            bool vflip = (sprflags&0x80)!=0;
            // The table after the first 512 bytes holds two bits per sprite: bit 0 extends X and
            // bit 1 selects the large size.
            int sizebit = (mem[512+(spriteStart>>2)]>>((spriteStart&3)*2))&3;
            // With the X extension set, 128..255 become -128..-1 and 0..127 become 256..383, which
            // the bounds test then drops.
            if ((sizebit&1)!=0)
            {
                if (sprvalx>127)
                {
                    sprvalx-=256;
                }
                else
                {
                    sprvalx+=256;
                }
            }
            // A Y of 240 or more, after the +1, wraps to a negative row.
            if (sprvaly>=240)
            {
                sprvaly-=256;
            }
            int tilesW=(sizebit&2)!=0 ? objbx : objax;
            int tilesH=(sizebit&2)!=0 ? objby : objay;

            // Flags bits 1-3 pick one of eight 16-colour palettes starting at colour 128, e.g.
            // flags 0x06 give 176.
            int palid = ((sprflags&0xe)>>1)*16+0x80;
            // Name times 32 bytes, plus the second table offset when flags bit 0 is set; cells
            // below are 32 bytes apart across and 512 apart down, as names form rows of 16.
            int tileaddr=objbaseaddr+(((sprflags&1)!=0 ? objaofs:0)+(sprname*32)&0xffff);
            for (int tx=0;tx<tilesW;tx++)
            {
                for (int ty=0;ty<tilesH;ty++)
                {
                    // Flips reverse the cell order so the sprite stays within its box.
                    var realtx=hflip ? sprvalx+(tilesW-tx-1)*8 : sprvalx + tx*8;
                    var realty=vflip ? sprvaly+(tilesH-ty-1)*8 : sprvaly + ty*8;
                    // Cells entirely outside 0..255 across and 0..223 down are skipped.
                    if (!(realtx<=-8 || realtx>=256 || realty<=-8 || realty>=224))
                    {
                        int tileaddrfinal = tileaddr + tx * 32 + ty * 32 * 16;
                        tileaddrfinal &= 0xffff;
                        // Priority 0..3 maps to depth -0.1..0.05.
                        float  offz = sprpri*0.05f-0.1f;
                        // Converts pixels to grid cells centred on the screen, e.g. x 140 gives
                        // 17.5 + 0.5 - 16 = 2.
                        int cx = Mathf.RoundToInt(realtx/8.0f+0.5f - 16.0f);
                        int cy = -Mathf.RoundToInt(realty/8.0f+0.5f - 14 - 0.0625f);
                        Vector3 pos=new Vector3(cx+0.5f,cy+0.5f,offz);
                        TileData td = GenTileData4bpp(tileaddrfinal,palid,pos);
                        
                        if (td!=null)
                        {
                            int cx0=cx;
                            // A taken cell pushes the tile right, and after 32 steps to the next
                            // row, so no two tiles share a cell. The cell is reserved even when
                            // the CRC check below then drops the tile.
                            while (usedPos.Contains((cx,cy)))
                            {
                                cx++;
                                if (cx>=(cx0+32))
                                {
                                    cx-=32;
                                    cy++;
                                }
                            }
                            td.centerPos=new Vector3(cx+0.5f,cy+0.5f,offz);
                            usedPos.Add((cx,cy));
                            td.scale = new Vector3(hflip ? 1 : -1,(vflip) ? 1 : -1,1);
                            if (noDuplicateCRC)
                            {
                                if (!crcAcc.Contains(td.crcValue))
                                {
                                    tiles.Add(td);
                                    crcAcc.Add(td.crcValue);
                                }
                            }
                            else
                            {
                                tiles.Add(td);
                            }
                        }
                    }
                }
            }
            // Wraps so all 128 entries are visited once from the rotated start.
            spriteStart=(spriteStart+1)%128;
        }
    }

    /// <summary>
    /// Sprite sizes in 8-pixel cells, indexed by size bits 5-7, with A the small size and B the
    /// large; e.g. size 1 gives 1x1 and 4x4.
    /// </summary>
    int[] objsizeAX={1,1,1,2,2,4,2,2};
    int[] objsizeAY={1,1,1,2,2,4,4,4};
    int[] objsizeBX={2,4,8,4,8,8,4,4};
    int[] objsizeBY={2,4,8,4,8,8,8,4};
    uint[] cgMemCRC=new uint[16];
    /// <summary>
    /// Scratch copy of one 32-byte, 16-colour palette block for CalculateCurSceneData.
    /// </summary>
    byte[] cgMemBuf=new byte[32];

    /// <summary>
    /// CRCs of the current 16 palette blocks, rebuilt on each scene detection.
    /// </summary>
    HashSet<uint> cgSet = new HashSet<uint>(16);
    /// <summary>
    /// Decodes a 2-bit tile of 16 bytes: each row is two plane bytes in turn, and pixel j takes bit
    /// j of each. Colour 0 is clear with colIdx -1, and other values add cgofs to get the CGRAM
    /// colour number. Returns null when every pixel is 0.
    /// </summary>
    TileData GenTileData2bpp(int addr,int cgofs,Vector3 pos)
    {
        byte[] mem=snesPPU.GetPPUMemory();
        byte[] cgMem=snesPPU.GetCGMemory();
        Color[] t=new Color[0x40];
        // Holds 64 pixel slots plus the 4 palette colours at 64..67.
        Color[] tpal=new Color[0x44];
        int[] tint=new int[0x40];
        int[] tcol = new int[0x40];
        TileData ret=null;
        bool hasData=false;

        byte[] memBuf=new byte[16];
        for (int i=0;i<16;i++)
        {
            memBuf[i]=mem[addr+i];
        }
        for (int i=0;i<4;i++)
        {
            int c=cgMem[(cgofs+i)*2]+(cgMem[(cgofs+i)*2+1]<<8);
            tpal[i+64]=GetColorFromPalette(c);
        }
        
        for (int i=0;i<8;i++)
        {
            int plane0=mem[addr++];
            int plane1=mem[addr++];
            for (int j=0;j<8;j++)
            {
                int bit0=(plane0>>0)&1;
                int bit1=(plane1>>0)&1;
                int bits=bit0+(bit1<<1);
                if (bits==0)
                {
                    t[j+i*8] = new Color(0,0,0,0);
                    tcol[j+i*8]=-1;
                    tint[j+i*8]=0;
                }
                else 
                {
                    bits+=cgofs;
                    int c=cgMem[bits*2]+(cgMem[bits*2+1]<<8);
                    t[j+i*8]=GetColorFromPalette(c);
                    tpal[j+i*8]=GetColorFromPalette(c);
                    tint[j+i*8] = c;
                    tcol[j+i*8] = bits;
                    hasData=true;
                }
                plane0>>=1;
                plane1>>=1;
                
            }
        }
        if (hasData)
        {
            ret=new TileData();
            ret.centerPos=pos;
            ret.tileRes=8;
            ret.tiles=t;
            ret.tilesPal=tpal;
            ret.tilesInt=tint;
            ret.colIdx=tcol;
            // The CRC covers the raw tile bytes, so the same graphics under another palette give
            // the same value.
            ret.crcValue=crc32.ComputeChecksum(memBuf);
        }
        return ret;

    }
    /// <summary>
    /// Works like the 2-bit decoder, but planes 2 and 3 sit 16 bytes after planes 0 and 1, and tpal
    /// holds 16 palette colours after the pixels.
    /// </summary>
    TileData GenTileData4bpp(int addr,int cgofs,Vector3 pos)
    {
        byte[] mem=snesPPU.GetPPUMemory();
        byte[] cgMem=snesPPU.GetCGMemory();
        Color[] t=new Color[0x40];
        int[] tint=new int[0x40];
        int[] tcol = new int[0x40];
        bool hasData=false;
        TileData ret=null;
        byte[] memBuf = new byte[32];
        for (int i=0;i<32;i++)
        {
            memBuf[i]=mem[addr+i];

        }
        Color[] tpal=new Color[80];
        for (int i=0;i<16;i++)
        {
            int c=cgMem[(cgofs+i)*2]+(cgMem[(cgofs+i)*2+1]<<8);
            tpal[i+64]=GetColorFromPalette(c);
        }
        {
            for (int i=0;i<8;i++)
            {
                int plane0=mem[addr];
                int plane1=mem[addr+1];
                int plane2=mem[addr+16];
                int plane3=mem[addr+17];
                addr+=2;
                for (int j=0;j<8;j++)
                {
                    int bit0=(plane0>>0)&1;
                    int bit1=(plane1>>0)&1;
                    int bit2=(plane2>>0)&1;
                    int bit3=(plane3>>0)&1;
                    int bits=bit0+(bit1<<1)+(bit2<<2)+(bit3<<3);
                    if (bits==0)
                    {
                        t[j+i*8] = new Color(0,0,0,0);
                        tcol[j+i*8]=-1;
                        tint[j+i*8]=0;
                    }
                    else
                    {
                        bits+=cgofs;
                        int c=cgMem[bits*2]+(cgMem[bits*2+1]<<8);
                        tint[j+i*8]=c;
                        t[j+i*8]=GetColorFromPalette(c);
                        tpal[j+i*8]=GetColorFromPalette(c);
                        tcol[j+i*8]=bits;
                        hasData=true;
                    }
                    plane0>>=1;
                    plane1>>=1;
                    plane2>>=1;
                    plane3>>=1;
                    
                }
            }
        }
        if (hasData)
        {
            ret=new TileData();
            ret.centerPos=pos;
            ret.tileRes=8;
            ret.tiles=t;
            ret.tilesPal=tpal;
            ret.tilesInt=tint;
            ret.colIdx=tcol;
            ret.crcValue=crc32.ComputeChecksum(memBuf);
        }
        return ret;
    }
    /// <summary>
    /// 8-bit tiles spread four plane pairs 16 bytes apart over 64 bytes. The pixel value is used as
    /// the CGRAM colour number directly, cgofs is not added, and tilesPal is the pixel array
    /// itself.
    /// </summary>
    TileData GenTileData8bpp(int addr,int cgofs,Vector3 pos)
    {
        byte[] mem=snesPPU.GetPPUMemory();
        byte[] cgMem=snesPPU.GetCGMemory();
        Color[] t=new Color[0x40];
        int[] tint=new int[64];
        int[] tcol = new int[64];
        TileData ret=null;
        bool hasData=false;
        byte[] memBuf=new byte[64];

        for (int i=0;i<64;i++)
        {
            memBuf[i]=mem[addr+i];
        }
        for (int i=0;i<8;i++)
        {
            int plane0=mem[addr];
            int plane1=mem[addr+1];
            int plane2=mem[addr+16];
            int plane3=mem[addr+17];
            int plane4=mem[addr+32];
            int plane5=mem[addr+33];
            int plane6=mem[addr+48];
            int plane7=mem[addr+49];
            addr+=2;
            for (int j=0;j<8;j++)
            {
                int bit0=(plane0>>0)&1;
                int bit1=(plane1>>0)&1;
                int bit2=(plane2>>0)&1;
                int bit3=(plane3>>0)&1;
                int bit4=(plane4>>0)&1;
                int bit5=(plane5>>0)&1;
                int bit6=(plane6>>0)&1;
                int bit7=(plane7>>0)&1;
                int bits=bit0+(bit1<<1)+(bit2<<2)+(bit3<<3)+(bit4<<4)+(bit5<<5)+(bit6<<6)+(bit7<<7);
                if (bits==0)
                {
                    tint[j+i*8]=0;
                    t[j+i*8] = new Color(0,0,0,0);
                    tcol[j+i*8]=-1;
                }
                else 
                {
                    int c=cgMem[bits*2]+(cgMem[bits*2+1]<<8);
                    tint[j+i*8]=c;
                    t[j+i*8]=GetColorFromPalette(c);
                    hasData=true;
                    tcol[j+i*8]=bits;
                }
                plane0>>=1;
                plane1>>=1;
                plane2>>=1;
                plane3>>=1;
                plane4>>=1;
                plane5>>=1;
                plane6>>=1;
                plane7>>=1;
                
            }
        }
        if (hasData)
        {
            ret=new TileData();
            ret.centerPos=pos;
            ret.tileRes=8;
            ret.tiles=t;
            ret.tilesPal=t;
            ret.tilesInt=tint;
            ret.colIdx=tcol;
            ret.crcValue=crc32.ComputeChecksum(memBuf);
        }
        return ret;
    }

    /// <summary>
    /// Mode 7 pixels are the odd bytes of a 128-byte tile block, in row-major order, each one a
    /// CGRAM colour number. 0 is clear with colIdx 0, and other pixels store their memory address
    /// in colIdx rather than a colour number. The CRC covers the 64 pixel bytes.
    /// </summary>
    TileData GenTileDataMode7(int tileNum,Vector3 pos)
    {
        byte[] mem=snesPPU.GetPPUMemory();
        byte[] cgMem=snesPPU.GetCGMemory();
        Color[] tile=new Color[0x40];
        int[] tint = new int[64];
        int[] tcol = new int[64];
        TileData ret=null;
        bool hasData=false;
        byte[] memBuf = new byte[64];
        int addr=tileNum*64*2;

        for (int i=0;i<64;i++)
        {
            memBuf[i]=mem[addr+i*2+1];
        }
        // When bit 0x40 of the start-frame register copy at index 51 is set, the top pixel bit is
        // dropped, leaving 128 colours.
        bool isEXTBG = (snesPPU._ppuStartFrame[51]&0x40)!=0;
        for (int x=0;x<8;x++)
        {
            for (int y=0;y<8;y++)
            {
                int pixeladdr=(x+y*8+tileNum*64)*2+1;
                
                int cgOfs = mem[pixeladdr];
                if (isEXTBG)
                {
                    cgOfs&=0x7f;
                }
                cgOfs*=2;
                if (cgOfs==0)
                {
                    tint[x+y*8]=0;
                    tile[x+y*8] = new Color(0,0,0,0);
                    tcol[x+y*8]=0;
                }
                else
                {
                    int c = (cgMem[cgOfs+1]<<8)+cgMem[cgOfs];
                    tint[x+y*8]=c;
                    tile[x+y*8]=GetColorFromPalette(c);
                    tcol[x+y*8]=pixeladdr;
                    hasData=true;
                }
            }
        }
        if (hasData)
        {
            ret=new TileData();
            ret.centerPos=pos;
            ret.tileRes=8;
            ret.tiles=tile;
            ret.tilesPal=tile;
            ret.tilesInt=tint;
            ret.colIdx=tcol;
            ret.crcValue=crc32.ComputeChecksum(memBuf);
        }
        return ret;
    }
    
    /// <summary>
    /// Returns the byte offset of a map entry: 32x32 entries of 2 bytes per page, and bits 0 and 1
    /// of bgsc add pages for x or y past 31. E.g. x 33, y 5, bgsc 1 gives 2 + 320 + 0x800 = 2370.
    /// Cells of 2x2 tiles halve both coordinates first.
    /// </summary>
    int GetTileAddress(int x, int y, byte bgsc, byte tileSize)
    {
        if (tileSize!=0)
        {
            x>>=1;
            y>>=1;
        }
        int scrnoffs = 0;
        if ((bgsc & 0x01)!=0)
        {
            if ((x & 0x20)!=0)
                scrnoffs += 0x800;
            // With both bits set, y past 31 adds two pages; with only bit 1 set it adds one.
            if ((bgsc & 0x02)!=0 && (y & 0x20)!=0)
                scrnoffs += 0x1000;
        }
        else if ((bgsc & 0x02)!=0 && (y & 0x20)!=0)
        {
            scrnoffs += 0x800;
        }
        
        return (x & 0x1f) * 2 + (y & 0x1f) * 64 + scrnoffs;
    }

    public override ModData.SceneData GetCurSceneData()
    {
        return curSceneData;
    }
    /// <summary>
    /// Falls back to the global material scene's info when the current scene has none.
    /// </summary>
    public override ModData.SceneInfo GetCurSceneInfo()
    {
        if (curSceneData!=null && curSceneData.sceneInfo!=null)
        {
            return curSceneData.sceneInfo;
        }
        var d = GetGlobalMaterialSceneData();
        if (d !=null)
        {
            return d.sceneInfo;
        } 
        return null;
    }
    public override ModData.SceneData GetGlobalMaterialSceneData()
    {
        var modData=masterExectutor.modData;
        if (modData==null)
            return null;
        return modData.GetGlobalScene();
    }
    public override ModData.SceneData GetDetectedSceneData()
    {
        return detectedSceneData;
    }
    /// <summary>
    /// An empty name or missing mod scenes clears the scene; otherwise the first scene with that
    /// name is taken, and an unknown name leaves the previous scene in place. The core refreshes in
    /// every case.
    /// </summary>
    public override void SetCurrentScene(string scene)
    {
        if (string.IsNullOrEmpty(scene) || masterExectutor.modData==null || masterExectutor.modData.sceneData==null)
        {
            curSceneData=null;
            masterExectutor.RefreshModData();
            return;
        }
        foreach (var sceneData in masterExectutor.modData.sceneData)
        {
            if (sceneData.sceneName==scene)
            {
                curSceneData=sceneData;
                break;
            }
        }
        masterExectutor.RefreshModData();
    }
    public override (string,DateTime,Texture2D) GetSaveSlotData(string slotPostfix)
    {
        return masterExectutor.LoadSaveStateInfo(slotPostfix);
    }
    public override (string,DateTime,Texture2D) GetSaveSlotDataFilename(string filename)
    {
        return masterExectutor.LoadSaveStateInfoFilename(filename);
    }
    /// <summary>
    /// Hashes each of the 16 32-byte blocks of CGRAM, then takes the first non-global scene for
    /// which any one CRC list is fully present among them. A scene with no lists matches at once. A
    /// match sets both scene fields; no match leaves curSceneData unchanged.
    /// </summary>
    public override void CalculateCurSceneData()
    {
        detectedSceneData=null;
        if (masterExectutor.modData == null)
        {
            return;
        }
        if (masterExectutor.modData.sceneData==null || masterExectutor.modData.sceneData.Count==0)
        {
            return;
        }
        byte[] cgmem = masterExectutor.CorePPU.GetCGMemory();
        cgSet.Clear();
        for (int i=0;i<512;i+=32)
        {
            for (int j=0;j<32;j++)
            {
                cgMemBuf[j]=cgmem[i+j];
            }
            cgSet.Add(crc32.ComputeChecksum(cgMemBuf));
        }
        
        // Scenes are tried in list order, so when several would match the earliest wins.
        for (int k=0;k < masterExectutor.modData.sceneData.Count;k++)
        {

            var scene = masterExectutor.modData.sceneData[k];
            if (scene.globalMaterialScene)
                continue;
            if (scene.palDetectCRCValues==null || scene.palDetectCRCValues.Count==0)
            {
                curSceneData = scene;
                detectedSceneData=scene;
                return;
            }
            for (int j =0;j < scene.palDetectCRCValues.Count;j++)
            {
                List<uint> detectCRCValues=scene.palDetectCRCValues[j];
                bool found=true;
                for (int i=0;i<detectCRCValues.Count;i++)
                {
                    if (!cgSet.Contains(detectCRCValues[i]))
                    {
                        found=false;
                        break;
                    }
                }
                if (found)
                {
                    curSceneData = scene;
                    detectedSceneData=scene;
                    return;
                }
            }
        }
    }

}
