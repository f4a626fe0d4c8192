/*
 * Runs an SNES emulation inside Unity one frame at a time. Update reads input, handles the menu,
 * rewind and fast-forward, and paces calls to RunFrame. RunFrame steps the vblank lines left over
 * from the previous frame and then the visible lines, each through ExecuteLine, which advances the
 * 65c816 and SPC700 cores by one scanline's cycle budget. State capture uses the same core getters
 * on two paths: SNESMemoryState copies everything into in-memory buffers for the rewind ring and
 * the tiered history, and SaveState/LoadStateFilename write serialized parameter objects followed
 * by raw memory blocks to a file. LoadRom must run before any frame, because it initializes the
 * memory map, CPUs and PPU and resets the rewind and history state.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using TMPro;

public class MasterExecutor : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so it refers to the instance that awoke most recently.
    /// </summary>
    public static MasterExecutor Instance;
    public MainMenuManager mainMenuManager;
    public ZSNESUIInterface uiInterface;
    public CPU65c816 CPUCore65c816;
    public CPUSPC700 CPUCoreSPC700;
    public DSPAudio DSPAudioCore;
    public MainMemoryMap CoreMemoryMap;
    /// <summary>
    /// Awake writes a back-reference into this PPU straight away, so it must be assigned before
    /// Awake runs.
    /// </summary>
    public SNESPPU CorePPU;
    public PPURenderer snesRenderer;
    public GameStateUI gameStateUI;
    public Camera mainCamera;

    /// <summary>
    /// Activated by SaveSlotSelect when the state-select button is pressed during normal play.
    /// </summary>
    public GameObject slotSelectOverlay;

    /// <summary>
    /// LoadRom searches its modInfo and audioModInfo lists for entries whose titleCRC holds the
    /// CRC32 of the cartridge title.
    /// </summary>
    public ModLoadData modLoadData;

    /// <summary>
    /// Header object written first into each state file. LoadSaveStateInfoFilename deserializes
    /// only this object to get the preview screenshot, so it must stay the first thing SaveState
    /// writes.
    /// </summary>
    [Serializable] public class SaveStateMaster
    {
        /// <summary>
        /// Copied from the executor's _saveStateVersionNo by GetState and StoreState; SetState does
        /// not read it back.
        /// </summary>
        public int _saveStateVersionNo;

        /// <summary>
        /// These two counters hold the cycle positions at capture time and SetState restores them,
        /// so execution resumes at the same point within the scanline.
        /// </summary>
        public int _cur65816Cycle;
        public int _curSPC700Cycle;
        /// <summary>
        /// Scene name from the UI interface's current scene data, or null when there is none;
        /// SetState passes it to SetCurrentScene as it is.
        /// </summary>
        public String _curScene;

        /// <summary>
        /// PNG bytes from CaptureScreenshot. StoreState overwrites them only when saveScreenshot is
        /// true, so rewind snapshots, which save with the default false, keep the null they were
        /// created with.
        /// </summary>
        public byte[] screenshot;
    }
    /// <summary>
    /// One tier of the play history. UpdateHistoryState keeps the newest state at index 0, and
    /// numIter counts the saves that reached this tier since it last passed its oldest state down
    /// to the next tier.
    /// </summary>
    [Serializable]
    public class MemoryStateGroup
    {
        public List<SNESMemoryState> states;
        public int numIter;
    }
    /// <summary>
    /// Whole play history, serialized as one object into the .szhistory file next to the -last
    /// state.
    /// </summary>
    [Serializable]
    public class MemoryStateHistory
    {
        public List<MemoryStateGroup> group;
        /// <summary>
        /// Unpaused play time added by UpdateHistoryState; each history snapshot is stamped with
        /// the value at the moment it was taken.
        /// </summary>
        public float timeElapsed;
        /// <summary>
        /// Counts up toward the 20-second save interval and keeps the remainder after each save.
        /// </summary>
        public float timer;
    }
    /// <summary>
    /// Complete in-memory snapshot of every core. Initialize must run before SaveState or LoadState
    /// because it allocates the fixed-size buffers that both methods copy through; after that,
    /// reusing a snapshot allocates nothing. The Serializable attribute lets whole history tiers,
    /// private fields included, be written by BinaryFormatter.
    /// </summary>
    [Serializable] public class SNESMemoryState : EmuUIInterface.MemoryState
    {
        private SaveStateMaster masterState;

        private CPU65c816.SaveState65816 state65816;
        private CPUSPC700.SaveStateSPC700 stateSPC700;
        private SNESPPU.PPUParams statePPU;
        private DSPAudio.SaveStateData stateDSP;
        private byte[] mainRam;
        private byte[] spcRam;
        private byte[] cgRam;
        /// <summary>
        /// The "Start" buffers mirror the PPU's start-of-frame copies of CG and OAM memory, which
        /// are saved separately from the live arrays.
        /// </summary>
        private byte[] cgRamStart;
        private byte[] oamRam;
        private byte[] oamRamStart;
        private byte[] ppuRam;
        private byte[] ioRegisters;

        /// <summary>
        /// Play time passed to SaveState; history entries get MemoryStateHistory.timeElapsed, and
        /// the rewind ring gets the default 0.
        /// </summary>
        private float timerValue;

        /// <summary>
        /// The buffer lengths here must match the counts that SaveState and LoadState hand to
        /// Array.Copy, for example 128 * 1024 for main RAM and 544 for OAM; a shorter buffer would
        /// make those copies throw.
        /// </summary>
        public override void Initialize(EmuUIInterface uiInterface)
        {
            masterState = new SaveStateMaster();
            state65816 = new CPU65c816.SaveState65816();
            stateSPC700 = new CPUSPC700.SaveStateSPC700();
            statePPU = new SNESPPU.PPUParams();
            stateDSP = new DSPAudio.SaveStateData();
            // Init runs before DSPAudio.SaveData fills the object, which is the same order the
            // file SaveState uses for its own DSP state.
            stateDSP.Init();

            mainRam = new byte[128 * 1024];
            spcRam = new byte[64 * 1024];
            cgRam = new byte[512];
            cgRamStart = new byte[512];
            oamRam = new byte[544];
            oamRamStart = new byte[544];
            ppuRam = new byte[64 * 1024];
            ioRegisters = new byte[0x4000];
        }

        /// <summary>
        /// Header, CPU, PPU and DSP parameters are filled in place by the cores' StoreState and
        /// SaveData, and then each memory region is copied into this snapshot's own buffers, so the
        /// snapshot does not change as emulation continues. The copy counts are fixed, and
        /// Array.Copy throws if a core array is shorter than its count.
        /// </summary>
        public override void SaveState(EmuUIInterface uiInterface, bool saveScreenshot = false, float timerVal = 0.0f)
        {
            // The interface must be the concrete type that carries masterExectutor; any other
            // EmuUIInterface implementation fails this cast.
            MasterExecutor masterExec = ((ZSNESUIInterface)uiInterface).masterExectutor;
            
            byte[] coreMainRam = masterExec.CoreMemoryMap.GetRam();
            byte[] coreSpcRam = masterExec.CPUCoreSPC700.GetSPC700Memory();
            byte[] coreCgRam = masterExec.CorePPU.GetCGMemory();
            byte[] coreCgRamStart = masterExec.CorePPU.GetCGMemoryStartFrame();
            byte[] coreOamRam = masterExec.CorePPU.GetOAMMemory();
            byte[] coreOamRamStart = masterExec.CorePPU.GetStartFrameOAMMemory();
            byte[] corePpuRam = masterExec.CorePPU.GetPPUMemory();
            byte[] coreIoRegisters = masterExec.CorePPU.GetIORegisters();

            // With saveScreenshot false the header keeps whatever screenshot it already had, so a
            // recycled history snapshot gets a fresh image only because UpdateHistoryState passes
            // true.
            masterExec.StoreState(masterState, saveScreenshot);
            masterExec.CPUCore65c816.StoreState(state65816);
            masterExec.CPUCoreSPC700.StoreState(stateSPC700);
            masterExec.CorePPU.StoreState(statePPU);
            masterExec.DSPAudioCore.SaveData(stateDSP);

            Array.Copy(coreMainRam, mainRam, 128 * 1024);
            Array.Copy(coreSpcRam, spcRam, 64 * 1024);
            Array.Copy(coreCgRam, cgRam, 512);
            Array.Copy(coreCgRamStart, cgRamStart, 512);
            Array.Copy(coreOamRam, oamRam, 544);
            Array.Copy(coreOamRamStart, oamRamStart, 544);
            Array.Copy(corePpuRam, ppuRam, 64 * 1024);
            Array.Copy(coreIoRegisters, ioRegisters, 0x4000);

            // Defaults to 0 when the caller gives no time, which is the case for the rewind ring.
            timerValue = timerVal;
        }

        /// <summary>
        /// Restores the component parameters first and then copies the saved buffers back into the
        /// arrays that the core getters return, in the same region order as SaveState.
        /// </summary>
        public override void LoadState(EmuUIInterface uiInterface)
        {
            MasterExecutor masterExec = ((ZSNESUIInterface)uiInterface).masterExectutor;

            byte[] coreMainRam = masterExec.CoreMemoryMap.GetRam();
            byte[] coreSpcRam = masterExec.CPUCoreSPC700.GetSPC700Memory();
            byte[] coreCgRam = masterExec.CorePPU.GetCGMemory();
            byte[] coreCgRamStart = masterExec.CorePPU.GetCGMemoryStartFrame();
            byte[] coreOamRam = masterExec.CorePPU.GetOAMMemory();
            byte[] coreOamRamStart = masterExec.CorePPU.GetStartFrameOAMMemory();
            byte[] corePpuRam = masterExec.CorePPU.GetPPUMemory();
            byte[] coreIoRegisters = masterExec.CorePPU.GetIORegisters();

            // Besides the cycle counters, SetState also switches the UI's current scene to the
            // saved scene name.
            masterExec.SetState(masterState);
            masterExec.CPUCore65c816.SetState(state65816);
            masterExec.CPUCoreSPC700.SetState(stateSPC700);
            masterExec.CorePPU.SetState(statePPU);
            masterExec.DSPAudioCore.LoadData(stateDSP);
            Array.Copy(mainRam, coreMainRam, 128 * 1024);
            Array.Copy(spcRam, coreSpcRam, 64 * 1024);
            Array.Copy(cgRam, coreCgRam, 512);
            Array.Copy(cgRamStart, coreCgRamStart, 512);
            Array.Copy(oamRam, coreOamRam, 544);
            Array.Copy(oamRamStart, coreOamRamStart, 544);
            Array.Copy(ppuRam, corePpuRam, 64 * 1024);
            Array.Copy(ioRegisters, coreIoRegisters, 0x4000);
        }

        public override float GetTimerValue()
        {
            return timerValue;
        }

        /// <summary>
        /// Returns a new 2x2 placeholder texture when no screenshot was stored. Otherwise Unity's
        /// LoadImage resizes the texture to the PNG's size. Each call allocates a new texture for
        /// the caller.
        /// </summary>
        public override Texture2D GetScreenshot()
        {
            Texture2D tex = new Texture2D(2, 2); // Temporary texture
            if (masterState.screenshot != null && masterState.screenshot.Length > 0)
                tex.LoadImage(masterState.screenshot);
            return tex;
        }
    }

    /// <summary>
    /// Lets save state, last-save and history files build only the types they hold.
    /// </summary>
    public class SaveStateBinder : System.Runtime.Serialization.SerializationBinder
    {
        /// <summary>
        /// Matched by FullName alone; the assembly name passed to BindToType is ignored. The
        /// generic List types are listed because a MemoryStateHistory contains lists of groups and
        /// of snapshots.
        /// </summary>
        private static readonly Type[] allowedTypes = { typeof(SaveStateMaster), typeof(CPU65c816.SaveState65816),
            typeof(CPUSPC700.SaveStateSPC700), typeof(SNESPPU.PPUParams), typeof(DSPAudio.SaveStateData), typeof(DSPAudio.VoiceState),
            typeof(DSPAudio.VoiceModState), typeof(MemoryStateHistory), typeof(List<MemoryStateGroup>), typeof(MemoryStateGroup),
            typeof(List<SNESMemoryState>), typeof(SNESMemoryState) };

        /// <summary>
        /// Any type outside the list throws and aborts the Deserialize call. LoadSaveStateHistory
        /// catches this and starts an empty history; LoadStateFilename and
        /// LoadSaveStateInfoFilename let it propagate to their callers.
        /// </summary>
        public override Type BindToType(string assemblyName, string typeName)
        {
            foreach (Type type in allowedTypes)
            {
                if (type.FullName == typeName)
                    return type;
            }
            throw new System.Runtime.Serialization.SerializationException("Type not allowed in a save state: " + typeName);
        }
    }


    /// <summary>
    /// Stamped into every SaveStateMaster by GetState and StoreState.
    /// </summary>
    private int _saveStateVersionNo = 1;
    public struct TraceLogEntry
    {
        public long timestamp;
        public string log;
    }
    /// <summary>
    /// Buffered by LogTrace and written out in timestamp order by FlushTraceLogs at the end of each
    /// RunFrame.
    /// </summary>
    public List<TraceLogEntry> traceLogs = new List<TraceLogEntry>();

    public void LogTrace(long timestamp, string log)
    {
        traceLogs.Add(new TraceLogEntry { timestamp = timestamp, log = log });
    }

    /// <summary>
    /// Unlike LogTrace, writes straight to the SPC trace file with a "timestamp: " prefix, and does
    /// so only when --spctrace was given and the writer has been opened.
    /// </summary>
    public void LogSPCTrace(long timestamp, string log)
    {
        if (enableSPCTrace && spcTraceWriter != null)
        {
            spcTraceWriter.WriteLine($"{timestamp}: {log}");
        }
    }

    /// <summary>
    /// Sorts before writing so the file is in timestamp order whatever order LogTrace was called
    /// in; List.Sort is not stable, so entries with equal timestamps may swap. The list is cleared
    /// only after a write, which needs trace.log to be open.
    /// </summary>
    public void FlushTraceLogs()
    {
        if (traceWriter != null && traceLogs.Count > 0)
        {
            traceLogs.Sort((a, b) => a.timestamp.CompareTo(b.timestamp));
            foreach (var entry in traceLogs)
            {
                traceWriter.WriteLine(entry.log);
            }
            traceLogs.Clear();
        }
    }


    public bool IsRunning { get; set; }
    /// <summary>
    /// CPU debug output writer. StartExecution opens cpu_output.txt when enableDebugCPU is set,
    /// RunFrame replaces it for a frame debug, and OutputDebug opens it on demand.
    /// </summary>
    StreamWriter writer;

    /// <summary>
    /// Master-cycle budget of one scanline. GetPixelNo divides cycles by 4, so 1364 cycles span
    /// pixel positions 0 to 340.
    /// </summary>
    private const int kCyclesPerScanline = 1364;
    private const int kLeftEdgeCycle = 88;
    private const int kMiddleCycle = 536;
    /// <summary>
    /// ExecuteLine runs the main CPU up to this cycle before HDMA, and IsInHBlank reports true past
    /// it; 1112 / 4 is pixel 278.
    /// </summary>
    private const int kRightEdgeCycle = 1112;
    private const int kCPUDRAMRefresh = 40;
    private const int kDMACyclePerByte = 8;
    private const int kSPCCyclePerClock = 24;
    public const int kVBlankLine = 225;
    public const int kVBlankLineOverscan = 240;
    /// <summary>
    /// Last line index of a frame. RunFrame's vblank loop runs from the visible line count up to
    /// and including this line, for example 225 to 261, which is 37 lines and 262 lines per frame
    /// on NTSC without overscan.
    /// </summary>
    private const int kLastLineNTSC = 261;
    private const int kLastLinePAL = 311;

    public ModData modData { get; set; }
    public ModData audioModData { get; set; }

    /// <summary>
    /// Maps a bus address to the byte forced there; ApplyCheatCodes rebuilds it from scratch and
    /// keeps the first value added for each address.
    /// </summary>
    public Dictionary<int, byte> cheatCodes { get; set; } = new Dictionary<int, byte>();
    public StreamWriter traceWriter;
    public StreamWriter spcTraceWriter;
    /// <summary>
    /// When true, StartExecution opens cpu_output.txt, AddDebugLine writes to it and CPUDebugOn
    /// returns true.
    /// </summary>
    public bool enableDebugCPU;
    public bool debugSPC700 = false;
    public bool fullDebugLogs = false;
    public int fullDebugLogStartFrame = 0;
    public int fullDebugLogEndFrame = 0;

    /// <summary>
    /// Multiplies each scanline's cycle budget in ExecuteLine. LoadRom resets it to 1, and RunFrame
    /// sets it from the global scene's overclockRatio.
    /// </summary>
    public float clockSpeedRatio = 1.0f;
    /// <summary>
    /// Applied after clockSpeedRatio, so the two multiply: ratios 1.5 and 1.2 turn 1364 cycles into
    /// 2046 and then 2455.
    /// </summary>
    public float clockSpeedRatio65816Only = 1.0f;

    /// <summary>
    /// Set by LoadRom from the ROM's country code. It selects 60 or 50 frames per second in Update
    /// and the last line of the frame in RunFrame.
    /// </summary>
    public bool IsNTSC;
    /// <summary>
    /// Refreshed from the PPU at the start of every RunFrame and used to choose 225 or 240 visible
    /// lines.
    /// </summary>
    public bool IsOverscan;

    /// <summary>
    /// These three trace switches are set from the --trace, --spctrace and --pputrace command-line
    /// arguments in Awake.
    /// </summary>
    public bool enableTraceLog = false;
    public bool enableSPCTrace = false;
    public bool enablePPUTrace = false;

    /// <summary>
    /// Rewind and fast-forward indicators. Update hides them each frame and shows them again on
    /// even whole values of _speedUpTimer, which makes them blink.
    /// </summary>
    public GameObject fastForward;
    public GameObject rewind;

    public TextMeshProUGUI textrewff;

    /// <summary>
    /// Ring buffer of rewind snapshots. SetupSaveFrames grows it, and indexing wraps at the menu's
    /// numRewindFrames setting.
    /// </summary>
    private List<SNESMemoryState> _rewindStates = new List<SNESMemoryState>();
    /// <summary>
    /// Scratch snapshot into which GetRewindFrame saves the live state while it previews an older
    /// frame, then loads it back.
    /// </summary>
    private SNESMemoryState _currentHeldState = new SNESMemoryState();
    /// <summary>
    /// Tiered play history. LoadRom replaces it with the .szhistory contents or an empty history,
    /// and UpdateHistoryState adds to it.
    /// </summary>
    private MemoryStateHistory _currentHistoryState = new MemoryStateHistory();
    /// <summary>
    /// Offscreen target of 198x122 that the camera renders into; CaptureScreenshot and
    /// GetRewindFrame read a 128x112 region of it into saveStateTexture.
    /// </summary>
    private RenderTexture saveStateRenTexture;
    private Texture2D saveStateTexture;

    /// <summary>
    /// Capacity of each history tier. The array length, 4, is also the number of tiers that
    /// UpdateHistoryState cascades through.
    /// </summary>
    private int[] kNumMemoryStates = { 5, 5, 5, 5 };

    private int prevHeight = 0;
    private int prevWidth = 0;
    /// <summary>
    /// Debounces window resizes: each size change restarts this 0.25-second countdown, so
    /// resolutionChanged fires once after the size has stayed the same for that long.
    /// </summary>
    private float resChangeTimer = 0.0f;

    /// <summary>
    /// Sets the static instance and the PPU back-reference before anything else, then reads
    /// command-line flags, installs the helper components and initializes the menu and renderer
    /// before the first Update or Start.
    /// </summary>
    private void Awake()
    {
        Instance = this;
        CorePPU.masterExecutor = this;

        prevHeight = Screen.height;
        prevWidth = Screen.width;

        // Element 0 is the program path, so parsing starts at 1. Any argument that does not begin
        // with "-" becomes the game to load, the last one wins, and unknown dash options are
        // ignored.
        string[] cmdLine = Environment.GetCommandLineArgs();
        if (cmdLine.Length > 1)
        {
            for (int i = 1; i < cmdLine.Length; ++i)
            {
                if (cmdLine[i] == "--trace")
                {
                    enableTraceLog = true;
                }
                else if (cmdLine[i] == "--spctrace")
                {
                    enableSPCTrace = true;
                }
                else if (cmdLine[i] == "--pputrace")
                {
                    enablePPUTrace = true;
                }
                else if (!cmdLine[i].StartsWith("-"))
                {
                    mainMenuManager.gameToLoad = cmdLine[i];
                }
            }
        }

        if (enablePPUTrace)
        {
            // The PPU tracer component is added only when --pputrace was given.
            gameObject.AddComponent<PPUTracer>();
        }

        var mouseCursor = Resources.Load<Texture2D>("MouseCursor");
        if (mouseCursor != null)
        {
            Cursor.SetCursor(mouseCursor, Vector2.zero, CursorMode.Auto);
        }

        if (this.GetComponent<AudioVisualizer>() == null)
        {
            this.gameObject.AddComponent<AudioVisualizer>();
        }


        // The menu and the renderer are initialized in separate try blocks, so an exception in one
        // is logged and does not stop the other from being attempted.
        try
        {
            mainMenuManager.Initialize(uiInterface);
        }
        catch (Exception e)
        {
            Debug.LogError("Main Menu Init Error:" + e.Message + " " + e.StackTrace);
        }
        try
        {
            snesRenderer.Init();
        }
        catch (Exception snesE)
        {
            Debug.LogError("SNES Renderer Init Error:" + snesE.Message + " " + snesE.StackTrace);
        }
        // The screen material's _UIFade starts at 1 here; LoadRom, Reset and ReturnToGame set it
        // back to 0 when gameplay takes over.
        snesRenderer.screenMat.SetFloat("_UIFade", 1.0f);

        // These sizes fix the preview region that CaptureScreenshot and GetRewindFrame read back:
        // 128x112 pixels from a 198x122 render.
        saveStateTexture = new Texture2D(128, 112, TextureFormat.RGBA32, false);
        saveStateRenTexture = new RenderTexture(198, 122, 24);
        // The held state needs its buffers before GetRewindFrame first saves into it.
        _currentHeldState.Initialize(uiInterface);
    }

    /// <summary>
    /// Start runs after every Awake, so a game named on the command line is loaded only once the
    /// menu manager has been initialized.
    /// </summary>
    private void Start()
    {
        if (!String.IsNullOrEmpty(mainMenuManager.gameToLoad))
        {
            mainMenuManager.LoadGame(mainMenuManager.gameToLoad);
        }
    }

    List<int> debugFind = new List<int>();

    bool[] found;
    bool debugAddrFound = false;

    /// <summary>
    /// Checksums the UTF-8 bytes of the cartridge title so LoadRom can match mod entries by their
    /// titleCRC values.
    /// </summary>
    private Crc32 crc32 = new Crc32();

    public bool DisplayFullDebug()
    {
        if (fullDebugLogs)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns enableDebugCPU. The first time an address in debugFind is reached, it logs the
    /// address, switches CPU debugging on and dumps PPU data; the found array makes each address
    /// report once.
    /// </summary>
    public bool CPUDebugOn(int addr)
    {
        if (found == null)
        {
            debugFind = new List<int>();
            found = new bool[debugFind.Count];
        }

        if (debugFind.Contains(addr))
        {
            int i = debugFind.IndexOf(addr);
            if (!found[i])
            {
                Debug.Log("FOUND: " + debugFind[i].ToString("X6"));
                debugAddrFound = true;
                found[i] = true;
                enableDebugCPU = true;
                CorePPU.DumpPPUData();
            }
        }

        // After a debugFind hit, reaching 0xCC45 logs main RAM bytes 0x40 to 0x5F (32 values) and
        // clears the flag, so this dump happens once per hit.
        if (addr == 0xCC45 && debugAddrFound)
        {
            Debug.Log("FOUND2: " + addr.ToString("X6"));
            for (int a = 0x40; a <= 0x5F; ++a)
            {
                Debug.Log(a.ToString("X2") + " " + CoreMemoryMap.GetRam()[a].ToString("X2"));
            }

            debugAddrFound = false;
        }

        return enableDebugCPU;
    }

    public bool SPCDebugOn()
    {
        return debugSPC700;
    }

    public bool DisplayFullDebugSPC()
    {
        return fullDebugLogs;
    }

    public int GetNumRewindFrames()
    {
        return _numRewinds;
    }
    public int GetCurRewindPtr()
    {
        return _curRewindPtr;
    }

    /// <summary>
    /// While paused, Update runs a frame only when StepFrameForward has set _progressFrame, and it
    /// keeps audio paused.
    /// </summary>
    public void PauseGame()
    {
        _gamePaused = true;
        DSPAudioCore.GamePaused();
    }

    public void ResumeGame()
    {
        _gamePaused = false;
        DSPAudioCore.GameUnpaused();
    }

    /// <summary>
    /// Consumed by the next Update in the paused branch, which runs exactly one frame and clears
    /// the flag.
    /// </summary>
    public void StepFrameForward()
    {
        _progressFrame = true;
    }

    /// <summary>
    /// _curRewindPtr points at the next slot to write, so the newest snapshot is one before it. For
    /// example, with pointer 0 and a 60-frame ring, it wraps to slot 59. Decrementing _numRewinds
    /// stops stepping past the oldest valid snapshot.
    /// </summary>
    public void StepFrameBackward()
    {
        if (_numRewinds > 0)
        {
            MainMenuManager.MainMenuSettings mainMenuSettingsLocal = MainMenuManager.Instance.mainMenuSettings;
            _curRewindPtr--;
            if (_curRewindPtr < 0)
                _curRewindPtr += mainMenuSettingsLocal.numRewindFrames;
            _rewindStates[_curRewindPtr].LoadState(uiInterface);
            _numRewinds--;

            CorePPU.SetDirty();
        }
    }


    /// <summary>
    /// Builds a preview of the state rewFrame + 1 snapshots back without committing to it. It saves
    /// the live state, loads the old slot, runs one frame, renders and reads back the image, then
    /// reloads the held state. For example, with pointer 3, rewFrame 5 and a 60-frame ring, the
    /// slot is 3 - 6 + 60 = 57. The returned texture is shared and is overwritten by the next
    /// preview or screenshot capture.
    /// </summary>
    public Texture GetRewindFrame(int rewFrame)
    {
        rewFrame = Mathf.Min(rewFrame, _numRewinds - 1);

        int rewPtr = _curRewindPtr - (rewFrame + 1);
        if (rewPtr < 0)
        {
            rewPtr += MainMenuManager.Instance.mainMenuSettings.numRewindFrames;
        }
        _currentHeldState.SaveState(uiInterface);

        _rewindStates[rewPtr].LoadState(uiInterface);


        CorePPU.SetDirty();
        // One frame is emulated after the load so the renderer has picture data for the restored
        // state before the camera renders it.
        RunFrame();
        snesRenderer.GenerateBackgrounds();

        RenderTexture origTex = mainCamera.targetTexture;
        mainCamera.targetTexture = saveStateRenTexture;
        mainCamera.Render();
        mainCamera.targetTexture = origTex;

        RenderTexture.active = saveStateRenTexture;
        // Reads the 128x112 region that starts 35 pixels in from the left of the render target
        // into the texture's origin.
        saveStateTexture.ReadPixels(new Rect(35, 0, saveStateTexture.width, saveStateTexture.height), 0, 0);
        Color[] pixels = saveStateTexture.GetPixels();
        // Alpha is forced to 1 so the preview is opaque whatever alpha the camera rendered.
        for (int a = 0; a < pixels.Length; ++a)
        {
            pixels[a].a = 1.0f;
        }
        
        saveStateTexture.SetPixels(pixels);
        saveStateTexture.Apply();
        RenderTexture.active = null;

        _currentHeldState.LoadState(uiInterface);

        CorePPU.SetDirty();

        return saveStateTexture;
    }

    /// <summary>
    /// Commits a rewind: the pointer moves back rewFrame + 1 slots and the valid count shrinks by
    /// the same amount, so the newer snapshots are later overwritten by fresh captures. For
    /// example, pointer 10, count 30 and rewFrame 4 give pointer 5 and count 25.
    /// </summary>
    public void LoadRewindFrame(int rewFrame)
    {
        rewFrame = Mathf.Min(rewFrame, _numRewinds - 1);

        int rewPtr = _curRewindPtr - (rewFrame + 1);
        if (rewPtr < 0)
        {
            rewPtr += MainMenuManager.Instance.mainMenuSettings.numRewindFrames;
        }
        _curRewindPtr = rewPtr;
        _numRewinds -= rewFrame + 1;

        _rewindStates[rewPtr].LoadState(uiInterface);
        // As after loading a state file, LoadNewGame runs on the UI interface once the snapshot is
        // in place, followed by one emulated frame to refresh the picture.
        uiInterface.LoadNewGame();
        CorePPU.SetDirty();

        RunFrame();
        snesRenderer.GenerateBackgrounds();
    }

    public void LoadHistoryFrame(EmuUIInterface.MemoryState memState)
    {
        memState.LoadState(uiInterface);
        uiInterface.LoadNewGame();

        CorePPU.SetDirty();

        RunFrame();
        snesRenderer.GenerateBackgrounds();
    }

    /// <summary>
    /// Builds a new header for the file SaveState and captures a screenshot every time, unlike
    /// StoreState, which fills an existing header and captures only on request.
    /// </summary>
    public SaveStateMaster GetState()
    {
        SaveStateMaster state = new SaveStateMaster();
        state._saveStateVersionNo = _saveStateVersionNo;
        state._cur65816Cycle = _cur65816Cycle;
        state._curSPC700Cycle = _curSPC700Cycle;
        state._curScene = null;

        state.screenshot = CaptureScreenshot();
        if (uiInterface.GetCurSceneData() != null)
        {
            state._curScene = uiInterface.GetCurSceneData().sceneName;
        }

        return state;
    }

    public void StoreState(SaveStateMaster state, bool saveScreenshot)
    {
        state._saveStateVersionNo = _saveStateVersionNo;
        state._cur65816Cycle = _cur65816Cycle;
        state._curSPC700Cycle = _curSPC700Cycle;
        state._curScene = null;
        if (saveScreenshot)
        {
            state.screenshot = CaptureScreenshot();
        }

        if (uiInterface.GetCurSceneData() != null)
        {
            state._curScene = uiInterface.GetCurSceneData().sceneName;
        }
    }

    /// <summary>
    /// Restores only the cycle counters and the scene; frame and line numbers are not part of the
    /// header.
    /// </summary>
    public void SetState(SaveStateMaster state)
    {
        _cur65816Cycle = state._cur65816Cycle;
        _curSPC700Cycle = state._curSPC700Cycle;

        uiInterface.SetCurrentScene(state._curScene);
    }

    /// <summary>
    /// The next RunFrame writes its CPU debug output and a PPU frame dump to frame_cpu_output.txt,
    /// then closes the file and clears this flag.
    /// </summary>
    public void OutputFrameDebug()
    {
        _frameDebug = true;
    }


    /// <summary>
    /// Shared with the CPU core through ref parameters. ExecuteLine subtracts each line's budget
    /// instead of zeroing the counters, so any overshoot past the budget carries into the next
    /// line.
    /// </summary>
    private int _cur65816Cycle;
    /// <summary>
    /// Counted 100 times finer than the main counter, since ExecuteLine subtracts numCycles * 100
    /// from it per line.
    /// </summary>
    private int _curSPC700Cycle;

    /// <summary>
    /// Incremented after each frame's vblank lines and reset to 0 by LoadRom and Reset; ExecuteLine
    /// tests its parity for the odd-frame line lengths.
    /// </summary>
    private int _frameNo;
    private int _lineNo;
    /// <summary>
    /// Set to the line number before each ExecuteLine and incremented at its end; GetRenderLineNo
    /// adds one more once the beam is past pixel 128.
    /// </summary>
    private int _renderLineNo;
    private bool _inVBlank;

    /// <summary>
    /// Update runs emulation only while this is true; otherwise it loads any game queued in the
    /// menu manager.
    /// </summary>
    private bool _executing;
    private bool _gamePaused;
    private bool _progressFrame;
    private bool _firstFrame;
    private bool _frameDebug;
    private int _multiFrameDebug;
    /// <summary>
    /// Real time not yet turned into emulated frames; Update converts it at 60 or 50 frames per
    /// second and scales it while fast-forwarding.
    /// </summary>
    private float _accumulatedDT;

    /// <summary>
    /// Opens the debug and trace writers that are enabled and not yet open, and resets the region
    /// flags; LoadRom recomputes IsNTSC and RunFrame refreshes IsOverscan.
    /// </summary>
    public void StartExecution()
    {
        if (enableDebugCPU)
        {
            writer = System.IO.File.CreateText("cpu_output.txt");
        }
        if (enableTraceLog && traceWriter == null)
        {
            traceWriter = new StreamWriter("trace.log");
            traceWriter.AutoFlush = true;
        }
        if (enableSPCTrace && spcTraceWriter == null)
        {
            spcTraceWriter = new StreamWriter("spctrace.log");
            spcTraceWriter.AutoFlush = true;
        }
        IsNTSC = false;
        IsOverscan = false;
    }

    /// <summary>
    /// Before switching games, the loaded ROM's battery save and -last state are written.
    /// Everything else happens only when StartLoadRom succeeds. The rewind and history state are
    /// reset, the cores are initialized with the memory map before the CPU reset that takes it,
    /// matching mods are applied, the overclock is set, and the -last state is loaded if requested.
    /// </summary>
    public void LoadRom(string fileName, bool loadLastState)
    {
        if (CoreMemoryMap != null && RomLoader.Instance.Loaded())
        {
            CoreMemoryMap.SaveSaveData();
            uiInterface.SaveState("-last");
        }

        if (RomLoader.Instance.StartLoadRom(fileName))
        {

            if (enableTraceLog && traceWriter == null)
            {
                traceWriter = new StreamWriter("trace.log");
                traceWriter.AutoFlush = true;
            }
            if (enableSPCTrace && spcTraceWriter == null)
            {
                spcTraceWriter = new StreamWriter("spctrace.log");
                spcTraceWriter.AutoFlush = true;
            }
            this.uiInterface.EndAudioCapture();

            // A fresh history is created before loading, so a missing .szhistory file leaves it
            // empty, and a failed read is replaced by an empty one in LoadSaveStateHistory.
            _currentHistoryState = new MemoryStateHistory();
            LoadSaveStateHistory();

            _curRewindPtr = 0;
            _numRewinds = 0;

            uiInterface.curSceneData = null;
            uiInterface.ClearProjectData();

            uiInterface.LoadCheatCodes();
            RomLoader.RomInfo romInfo = RomLoader.Instance.romInfo;
            // Country codes 0 and 1 and anything above 12, except 17, count as NTSC. For example,
            // 1 and 13 give NTSC, while 2, 12 and 17 give PAL.
            IsNTSC = (romInfo.country < 2 || romInfo.country > 12) && romInfo.country != 17;
            // The memory map is initialized and handed to the 65c816 before that CPU's reset,
            // which receives the map as an argument.
            CoreMemoryMap.Initialize();
            CoreMemoryMap.Set65c816CPU(CPUCore65c816);
            CPUCore65c816.Initialize(this, CPUCoreSPC700, CorePPU);
            CPUCore65c816.ResetCPU(romInfo, CoreMemoryMap);
            CPUCoreSPC700.Initialize(this);
            CPUCoreSPC700.ResetCPU();
            CorePPU.Init();
            snesRenderer.ResetRenderer();
            snesRenderer.screenMat.SetFloat("_UIFade", 0.0f);

            string title = RomLoader.Instance.romInfo.cartridgeTitle;
            if (!String.IsNullOrEmpty(title))
            {
                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(title);
                uint crc = crc32.ComputeChecksum(bytes);
                // Every entry whose titleCRC list contains the title's CRC is deserialized and
                // passed to SetModData in list order; the inner loop does not stop at the first
                // match.
                foreach (ModLoadData.ModInfo mod in modLoadData.modInfo)
                {
                    bool found = false;
                    foreach (uint modCRC in mod.titleCRC)
                    {
                        if (modCRC == crc)
                        {
                            found = true;
                        }
                    }

                    if (found)
                    {
                        TextAsset binAsset = Resources.Load<TextAsset>(mod.resourceName);
                        // Logs the size of the mod resource before it is deserialized; a
                        // deserialization exception is logged and the remaining entries are still
                        // checked.
                        Debug.Log(binAsset.bytes.Length);
                        try
                        {
                            BinaryFormatter binFormatter = new BinaryFormatter();

                            using (MemoryStream stream = new MemoryStream(binAsset.bytes))
                            {
                                ModData modData = (ModData)binFormatter.Deserialize(stream);
                                if (modData != null)
                                {
                                    Debug.Log("Set Mod Data");
                                    uiInterface.SetModData(modData);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Debug.LogError("Failed to deserialize data: " + e.Message);
                        }
                    }
                }
                // Same matching as above, but matching entries go to SetAudioModData.
                foreach (ModLoadData.ModInfo mod in modLoadData.audioModInfo)
                {
                    bool found = false;
                    foreach (uint modCRC in mod.titleCRC)
                    {
                        if (modCRC == crc)
                        {
                            found = true;
                        }
                    }

                    if (found)
                    {
                        TextAsset binAsset = Resources.Load<TextAsset>(mod.resourceName);
                        Debug.Log(binAsset.bytes.Length);
                        try
                        {
                            BinaryFormatter binFormatter = new BinaryFormatter();

                            using (MemoryStream stream = new MemoryStream(binAsset.bytes))
                            {
                                ModData modData = (ModData)binFormatter.Deserialize(stream);
                                if (modData != null)
                                {
                                    uiInterface.SetAudioModData(modData);
                                    Debug.Log("Set Audio Mod Data");
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Debug.LogError("Failed to deserialize data: " + e.Message);
                        }
                    }
                }
            }

            // Both ratios return to 1 for the new game. The global scene's overclockRatio is
            // adopted only when it is positive; for example, 1.5 makes each line's budget 1364 *
            // 1.5 = 2046 cycles.
            clockSpeedRatio = 1.0f;
            clockSpeedRatio65816Only = 1.0f;
            if (uiInterface.GetGlobalMaterialSceneData() != null)
            {
                ModData.SceneData globalMaterialSceneData = uiInterface.GetGlobalMaterialSceneData();
                if (globalMaterialSceneData.sceneInfo.overclockRatio > 0.0f &&
                    Mathf.Abs(clockSpeedRatio - globalMaterialSceneData.sceneInfo.overclockRatio) > float.Epsilon)
                {
                    clockSpeedRatio = globalMaterialSceneData.sceneInfo.overclockRatio;
                }
            }

            // Scene data is recalculated before RefreshModData so that the renderer receives the
            // new game's current scene.
            uiInterface.CalculateCurSceneData();
            RefreshModData();

            Cursor.visible = false;
            _executing = true;
            _firstFrame = true;
            _frameNo = 0;

            if (loadLastState)
            {
                // Loaded only after every core has been initialized, because the file overwrites
                // their state.
                LoadState("-last");
            }

            System.GC.Collect();

            DSPAudioCore.GameUnpaused();
        }
    }

    /// <summary>
    /// Rebuilds the cheat map from enabled cheats. Each code is converted, stripped of ":" and
    /// upper-cased, and only 8-character results are used, as six hex digits of address and two of
    /// value. For example, "7E0123:05" gives address 0x7E0123 and value 0x05. Non-hex text makes
    /// Convert.ToInt32 throw, and nothing here catches it.
    /// </summary>
    public void ApplyCheatCodes()
    {
        cheatCodes = new Dictionary<int, byte>();

        foreach (EmuUIInterface.CheatCode cheat in uiInterface.cheatCodes)
        {
            if (cheat.enabled)
            {
                foreach (string singleCheat in cheat.cheatCodes)
                {
                    string parsedCheat = uiInterface.ConvertCheatCode(singleCheat).Replace(":", "").ToUpper();
                    if (parsedCheat.Length == 8)
                    {
                        String addr = parsedCheat.Substring(0, 6);
                        String val = parsedCheat.Substring(6, 2);
                        AddCheatCode(Convert.ToInt32(addr, 16), (byte)Convert.ToInt32(val, 16), true);
                        // For bank 7E addresses below offset 0x2000, the same offset is also added
                        // in banks 0x00 to 0x3F and 0x80 to 0xBF (x + 128 reaches 128 to 191),
                        // which is 128 extra entries, for example 0x000123 and 0x800123.
                        if (addr.Substring(0, 2) == "7E" && Convert.ToInt32(addr.Substring(2, 4), 16) < 0x2000)
                        {
                            for (int x = 0; x < 64; ++x)
                            {
                                addr = parsedCheat.Substring(2, 4);
                                AddCheatCode(Convert.ToInt32(addr, 16) + 0x10000 * x, (byte)Convert.ToInt32(val, 16));
                                AddCheatCode(Convert.ToInt32(addr, 16) + 0x10000 * (x + 128), (byte)Convert.ToInt32(val, 16));
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// The first value added for an address wins and later duplicates are ignored, so the order of
    /// enabled cheats decides conflicts. Only the primary address is logged, because the mirrored
    /// calls leave debugShow false.
    /// </summary>
    private void AddCheatCode(int addr, byte val, bool debugShow=false)
    {
        if (!cheatCodes.ContainsKey(addr))
        {
            cheatCodes.Add(addr, val);
            if (debugShow)
            {
                Debug.Log("ADD CHEAT: " + addr.ToString("X6") + "-" + val.ToString("X2"));
            }
        }
    }

    /// <summary>
    /// Index of the next ring slot to write; the newest snapshot sits one slot before it.
    /// </summary>
    private int _curRewindPtr = 0;
    /// <summary>
    /// Number of valid snapshots behind the pointer, capped at numRewindFrames.
    /// </summary>
    private int _numRewinds = 0;
    /// <summary>
    /// Set when rewinding empties the ring, and cleared once the rewind button is released, so
    /// holding the button does not resume rewinding as new snapshots arrive.
    /// </summary>
    private bool _rewindHeld = false;
    /// <summary>
    /// Countdown between captures while playing, and accumulator for playback steps while
    /// rewinding.
    /// </summary>
    private float _timeToRewind = 0.0f;
    /// <summary>
    /// Advanced by the rewind or fast-forward speed; its integer parity drives the indicator blink.
    /// </summary>
    private float _speedUpTimer = 0.0f;

    /// <summary>
    /// Grows the ring to the configured size and never shrinks it, keeping existing slots. The
    /// counters are reset so earlier contents are not treated as valid history.
    /// </summary>
    public void SetupSaveFrames(MainMenuManager inst)
    {
        while (_rewindStates.Count < inst.mainMenuSettings.numRewindFrames)
        {
            SNESMemoryState newState = new SNESMemoryState();
            newState.Initialize(uiInterface);
            _rewindStates.Add(newState);
        }

        _curRewindPtr = 0;
        _numRewinds = 0;
    }

    /// <summary>
    /// Resets the cores in place, using ResetPPU instead of Init. Unlike LoadRom, it does not
    /// reinitialize the memory map, reload mods or history, or touch the rewind counters.
    /// </summary>
    public void Reset()
    {
        RomLoader.RomInfo romInfo = RomLoader.Instance.romInfo;
        CPUCore65c816.ResetCPU(romInfo, CoreMemoryMap);
        CPUCoreSPC700.ResetCPU();
        CorePPU.ResetPPU();
        snesRenderer.ResetRenderer();
        snesRenderer.screenMat.SetFloat("_UIFade", 0.0f);
        _executing = true;
        _firstFrame = true;
        Cursor.visible = false;
        _frameNo = 0;
        System.GC.Collect();
        DSPAudioCore.GameUnpaused();
    }

    /// <summary>
    /// Resumes after the menu without resetting any emulation state.
    /// </summary>
    public void ReturnToGame()
    {
        snesRenderer.screenMat.SetFloat("_UIFade", 0.0f);
        Cursor.visible = false;
        _executing = true;

        DSPAudioCore.GameUnpaused();
    }

    /// <summary>
    /// Writes the -last state when a game is running and a ROM is loaded, then closes the CPU debug
    /// and trace writers.
    /// </summary>
    void OnDestroy()
    {
        if (_executing && RomLoader.Instance.Loaded())
        {
            uiInterface.SaveState("-last");
        }
        if (enableDebugCPU)
        {
            writer.Close();
        }
        if (traceWriter != null)
        {
            traceWriter.Close();
        }
    }

    private void SaveSlotSelect()
    {
        slotSelectOverlay.SetActive(true);
    }

    /// <summary>
    /// Renders the main camera into the offscreen target, puts the camera's own target back, and
    /// reads a 128x112 region into saveStateTexture. If that throws, only the active render texture
    /// is reset, and the PNG is then encoded from whatever the texture last held. EncodeToPNG
    /// returns a new array, so each header owns its bytes.
    /// </summary>
    byte[] CaptureScreenshot()
    {
        try
        {
            RenderTexture origTex = mainCamera.targetTexture;
            mainCamera.targetTexture = saveStateRenTexture;
            mainCamera.Render();
            mainCamera.targetTexture = origTex;

            RenderTexture.active = saveStateRenTexture;
            saveStateTexture.ReadPixels(new Rect(35, 0, saveStateTexture.width, saveStateTexture.height), 0, 0);
            Color[] pixels = saveStateTexture.GetPixels();
            for (int a = 0; a < pixels.Length; ++a)
            {
                pixels[a].a = 1.0f;
            }
            saveStateTexture.SetPixels(pixels);
            saveStateTexture.Apply();
            RenderTexture.active = null;
        }
        catch (System.Exception)
        {
            RenderTexture.active = null;
        }
        return saveStateTexture.EncodeToPNG();
    }

    /// <summary>
    /// The path is the save folder plus the ROM name without extension plus ".szst" and the slot or
    /// postfix; for example, ROM "game.sfc" in slot 2 gives "game.szst2", and "-last" gives
    /// "game.szst-last". After five serialized objects, the raw blocks follow in the order main,
    /// SPC, CG, OAM, PPU, IO, CG start, OAM start. LoadStateFilename reads them in exactly this
    /// order, so any change has to be made in both.
    /// </summary>
    public void SaveState(string slotPostfix = "")
    {
        FileStream os = null;
        try
        {
            Debug.Log("Save State: " + slotPostfix);
            string destFile = MainMenuManager.Instance.uiInterface.GetSaveDataPathForSave(RomLoader.Instance.romInfo.filename) + "/" + System.IO.Path.GetFileNameWithoutExtension(RomLoader.Instance.romInfo.filename);
            if (String.IsNullOrEmpty(slotPostfix))
            {
                destFile += ".szst" + uiInterface.gameSaveData.saveSlot;
            }
            else
            {
                destFile += ".szst" + slotPostfix;
            }

            os = System.IO.File.Open(destFile, FileMode.Create);
            BinaryFormatter s = new BinaryFormatter();
            BinaryWriter b = new BinaryWriter(os);
            // GetState captures a screenshot, which LoadSaveStateInfoFilename later reads back as
            // the slot preview.
            s.Serialize(os, GetState());
            s.Serialize(os, CPUCore65c816.GetSaveState());
            s.Serialize(os, CPUCoreSPC700.GetState());
            s.Serialize(os, CorePPU.GetState());
            // A new DSP state object is built for each save, with Init run before SaveData fills
            // it.
            DSPAudio.SaveStateData dspState = new DSPAudio.SaveStateData();
            dspState.Init();
            DSPAudioCore.SaveData(dspState);
            s.Serialize(os, dspState);

            byte[] coreMainRam = CoreMemoryMap.GetRam();
            byte[] coreSpcRam = CPUCoreSPC700.GetSPC700Memory();
            byte[] coreCgRam = CorePPU.GetCGMemory();
            byte[] coreCgRamStart = CorePPU.GetCGMemoryStartFrame();
            byte[] coreOamRam = CorePPU.GetOAMMemory();
            byte[] coreOamRamStart = CorePPU.GetStartFrameOAMMemory();
            byte[] corePpuRam = CorePPU.GetPPUMemory();
            byte[] coreIoRegisters = CorePPU.GetIORegisters();
            os.Write(coreMainRam, 0, coreMainRam.Length);
            os.Write(coreSpcRam, 0, coreSpcRam.Length);
            os.Write(coreCgRam, 0, coreCgRam.Length);
            os.Write(coreOamRam, 0, coreOamRam.Length);

            os.Write(corePpuRam, 0, corePpuRam.Length);
            os.Write(coreIoRegisters, 0, coreIoRegisters.Length);

            os.Write(coreCgRamStart, 0, coreCgRamStart.Length);
            os.Write(coreOamRamStart, 0, coreOamRamStart.Length);


            os.Close();

            // The status message appears only for numbered slot saves, not for postfix files such
            // as -last.
            if (string.IsNullOrEmpty(slotPostfix))
            {
                gameStateUI.SetGameUIString("State " + uiInterface.gameSaveData.saveSlot + " Saved.");
            }

            // The history file is written only together with the -last state, and not when history
            // is disabled in the menu settings.
            if (slotPostfix == "-last" && !MainMenuManager.Instance.mainMenuSettings.historyDisabled)
            {
                destFile = MainMenuManager.Instance.uiInterface.GetSaveDataPathForSave(RomLoader.Instance.romInfo.filename) + "/" + System.IO.Path.GetFileNameWithoutExtension(RomLoader.Instance.romInfo.filename);
                destFile += ".szhistory";
                os = System.IO.File.Open(destFile, FileMode.Create);
                s = new BinaryFormatter();
                b = new BinaryWriter(os);
                s.Serialize(os, _currentHistoryState);
                os.Close();
            }
        }
        catch (Exception e)
        {
            // Any exception while saving closes the stream, logs the error, and does not reach the
            // caller.
            if (os != null)
                os.Close();
            Debug.LogError("Exception saving state: " + e);
        }
    }

    /// <summary>
    /// Uses the load path and the postfix exactly as given, with no fallback to the current slot.
    /// </summary>
    public ValueTuple<string, DateTime, Texture2D> LoadSaveStateInfo(string slotPostfix)
    {
        string destFile = MainMenuManager.Instance.uiInterface.GetSaveDataPathForLoad(RomLoader.Instance.romInfo.filename) + "/" + System.IO.Path.GetFileNameWithoutExtension(RomLoader.Instance.romInfo.filename);
        destFile += ".szst" + slotPostfix;
        return LoadSaveStateInfoFilename(destFile);
    }

    /// <summary>
    /// Returns ("", DateTime.Now, null) when the file is missing. Otherwise it returns the file
    /// name, its last write time and the screenshot texture, or null when the header has no image
    /// or it fails to decode. Only the header object is deserialized, and its exceptions propagate.
    /// </summary>
    public ValueTuple<string, DateTime, Texture2D> LoadSaveStateInfoFilename(string filename)
    {
        ValueTuple<string, DateTime, Texture2D> ret = new ValueTuple<string, DateTime, Texture2D>("", DateTime.Now, null);
        if (System.IO.File.Exists(filename))
        {
            ret.Item2 = System.IO.File.GetLastWriteTime(filename);

            using FileStream os = System.IO.File.Open(filename, FileMode.Open);
            BinaryFormatter s = new BinaryFormatter { Binder = new SaveStateBinder() };
            SaveStateMaster state = (SaveStateMaster)s.Deserialize(os);
            os.Close();
            Texture2D tex = new Texture2D(2, 2);
            if (state.screenshot != null && state.screenshot.Length > 0)
            {
                if (tex.LoadImage(state.screenshot))
                {
                    ret.Item3 = tex;
                }
            }
            ret.Item1 = filename;
        }

        return ret;
    }

    /// <summary>
    /// Builds the same file name as SaveState, but from the load path; an empty postfix selects the
    /// current slot.
    /// </summary>
    public void LoadState(string slotPostfix = "")
    {
        string destFile = MainMenuManager.Instance.uiInterface.GetSaveDataPathForLoad(RomLoader.Instance.romInfo.filename) + "/" + System.IO.Path.GetFileNameWithoutExtension(RomLoader.Instance.romInfo.filename);
        if (String.IsNullOrEmpty(slotPostfix))
        {
            destFile += ".szst" + uiInterface.gameSaveData.saveSlot;
        }
        else
        {
            destFile += ".szst" + slotPostfix;
        }

        LoadStateFilename(destFile);
    }

    /// <summary>
    /// Reads in the order SaveState wrote. The five parameter objects are applied first, and the
    /// raw blocks are then read straight into the arrays that the core getters return. A missing
    /// file only shows a status message.
    /// </summary>
    public void LoadStateFilename(string saveName)
    {
        if (System.IO.File.Exists(saveName))
        {
            using FileStream os = System.IO.File.Open(saveName, FileMode.Open);
            BinaryFormatter s = new BinaryFormatter { Binder = new SaveStateBinder() };
            BinaryReader b = new BinaryReader(os);
            SaveStateMaster state = (SaveStateMaster)s.Deserialize(os);
            CPU65c816.SaveState65816 state65816 = (CPU65c816.SaveState65816)s.Deserialize(os);
            CPUSPC700.SaveStateSPC700 stateSPC700 = (CPUSPC700.SaveStateSPC700)s.Deserialize(os);
            SNESPPU.PPUParams statePPU = (SNESPPU.PPUParams)s.Deserialize(os);
            DSPAudio.SaveStateData dspState = (DSPAudio.SaveStateData)s.Deserialize(os);
            SetState(state);
            CPUCore65c816.SetState(state65816);
            CPUCoreSPC700.SetState(stateSPC700);
            CorePPU.SetState(statePPU);
            DSPAudioCore.LoadData(dspState);

            byte[] coreMainRam = CoreMemoryMap.GetRam();
            byte[] coreSpcRam = CPUCoreSPC700.GetSPC700Memory();
            byte[] coreCgRam = CorePPU.GetCGMemory();
            byte[] coreCgRamStart = CorePPU.GetCGMemoryStartFrame();
            byte[] coreOamRam = CorePPU.GetOAMMemory();
            byte[] coreOamRamStart = CorePPU.GetStartFrameOAMMemory();
            byte[] corePpuRam = CorePPU.GetPPUMemory();
            byte[] coreIoRegisters = CorePPU.GetIORegisters();
            os.Read(coreMainRam, 0, coreMainRam.Length);
            os.Read(coreSpcRam, 0, coreSpcRam.Length);
            os.Read(coreCgRam, 0, coreCgRam.Length);
            os.Read(coreOamRam, 0, coreOamRam.Length);
            os.Read(corePpuRam, 0, corePpuRam.Length);
            os.Read(coreIoRegisters, 0, coreIoRegisters.Length);

            os.Read(coreCgRamStart, 0, coreCgRamStart.Length);
            os.Read(coreOamRamStart, 0, coreOamRamStart.Length);


            os.Close();


            // The message names the current slot number even when a postfix file such as -last was
            // loaded.
            gameStateUI.SetGameUIString("State " + uiInterface.gameSaveData.saveSlot + " Loaded.");

            uiInterface.LoadNewGame();
            CorePPU.SetDirty();
            // Cleared so the next RunFrame runs the restored frame's vblank lines. When LoadRom
            // loads -last, this undoes the _firstFrame it set just before.
            _firstFrame = false;

            // Also called from RunFrame when the overclock ratio changes, after which the SPC700's
            // sample position starts over.
            CPUCoreSPC700.ResetSampleGeneratedPointer();
        }
        else
        {
            gameStateUI.SetGameUIString("Save State Not Found.");
        }
    }


    /// <summary>
    /// A missing file keeps the empty history that LoadRom created, and any read or binding failure
    /// replaces the history with a new empty one.
    /// </summary>
    private void LoadSaveStateHistory()
    {
        try
        {
            string destFile = MainMenuManager.Instance.uiInterface.GetSaveDataPathForLoad(RomLoader.Instance.romInfo.filename) + "/" + System.IO.Path.GetFileNameWithoutExtension(RomLoader.Instance.romInfo.filename);
            destFile += ".szhistory";
            if (System.IO.File.Exists(destFile))
            {
                using FileStream os = System.IO.File.Open(destFile, FileMode.Open);
                BinaryFormatter s = new BinaryFormatter { Binder = new SaveStateBinder() };
                BinaryReader b = new BinaryReader(os);

                _currentHistoryState = (MemoryStateHistory)s.Deserialize(os);

                os.Close();
            }
        }
        catch (Exception)
        {
            _currentHistoryState = new MemoryStateHistory();
        }
    }

    /// <summary>
    /// Writes only when enableDebugCPU is set, through whichever writer StartExecution or RunFrame
    /// opened.
    /// </summary>
    public void AddDebugLine(string line)
    {
        if (enableDebugCPU)
        {
            writer.WriteLine(line);
        }
    }

    public bool IsExecuting()
    {
        return _executing;
    }

    /// <summary>
    /// Acts like pressing escape during normal play: stops rumble on both pads, halts execution,
    /// saves -last if a ROM is loaded, and opens the menu with audio paused. In other UI states it
    /// does nothing.
    /// </summary>
    public void OnControllerDisconnected()
    {
        if (_executing && uiInterface.emuState == EmuUIInterface.EmuState.Normal)
        {
            if (MainMenuManager.Instance.mainMenuSettings.snesRumble)
            {
                ZInputSystem.Instance.SetRumble(0, 0, 0);
                ZInputSystem.Instance.SetRumble(1, 0, 0);
            }
            _gamePaused = false;
            _executing = false;
            Cursor.visible = true;
            if (RomLoader.Instance.Loaded())
            {
                uiInterface.SaveState("-last");
            }
            mainMenuManager.OpenMenu();
            DSPAudioCore.GamePaused();
            mainMenuManager.AudioMenu();
        }
    }

    /// <summary>
    /// Each Update handles the resize debounce first. While executing, it then processes
    /// perspective-edit or normal-play input and layer toggles, and after that either runs a paused
    /// step, plays back rewind, or captures rewind and history and runs the frames that are due.
    /// When not executing, it loads any game queued by the menu.
    /// </summary>
    void Update()
    {
        int displayWidth = Screen.width;
        int displayHeight = Screen.height;

        if (prevHeight != displayHeight || prevWidth != displayWidth)
        {
            prevHeight = displayHeight;
            prevWidth = displayWidth;
            resChangeTimer = 0.25f;
        }

        if (resChangeTimer > 0.0f)
        {
            resChangeTimer -= Time.deltaTime;
            if (resChangeTimer <= 0.0f)
            {
                MainMenuManager.Instance.resolutionChanged.Invoke();
            }
        }

        if (_executing)
        {
            // In perspective edit mode audio stays paused and the controls are shown. Since the
            // state is not Normal, the paused branch below also runs, so emulation advances only
            // through frame steps.
            if (uiInterface.emuState == EmuUIInterface.EmuState.PerspectiveMod)
            {
                DSPAudioCore.GamePaused();
                string mode = uiInterface.inPerspectiveEdit ? "Perspective" : "Ortho";
                gameStateUI.SetGameUIString("[" + mode + "]. Up/Down = Z axis, Left/Right = forward/back, [ / ] FOV, - / = Angle, Backspace = Persp <-> Ortho");

                if (ZInputSystem.Instance.EscapePressed(true))
                {
                    rewind.SetActive(false);
                    fastForward.SetActive(false);

                    textrewff.gameObject.SetActive(false);
                    _gamePaused = false;
                    _executing = false;
                    Cursor.visible = true;
                    mainMenuManager.OpenMenu();
                    DSPAudioCore.GamePaused();
                    gameStateUI.SetGameUIString("");
                    uiInterface.emuState = EmuUIInterface.EmuState.Normal;
                    return;
                }
                if (Input.GetKeyDown(KeyCode.Backspace))
                {
                    uiInterface.inPerspectiveEdit = !uiInterface.inPerspectiveEdit;
                }
            }

            if (uiInterface.emuState == EmuUIInterface.EmuState.Normal)
            {
                // Save, load and state select are read only in Normal state, so they are inactive
                // during perspective editing.
                if (ZInputSystem.Instance.ButtonPressedThisFrame(0, ZInputSystem.GameInput.SaveState))
                {
                    SaveState("");
                }
                if (ZInputSystem.Instance.ButtonPressedThisFrame(0, ZInputSystem.GameInput.StateSelect))
                {
                    Cursor.visible = true;
                    SaveSlotSelect();
                    DSPAudioCore.GamePaused();
                }
                if (ZInputSystem.Instance.ButtonPressedThisFrame(0, ZInputSystem.GameInput.LoadState))
                {
                    LoadState();
                }

                if (ZInputSystem.Instance.EscapePressed(true))
                {
                    if (MainMenuManager.Instance.mainMenuSettings.snesRumble)
                    {
                        ZInputSystem.Instance.SetRumble(0, 0, 0);
                        ZInputSystem.Instance.SetRumble(1, 0, 0);
                    }
                    _gamePaused = false;
                    _executing = false;
                    Cursor.visible = true;
                    if (RomLoader.Instance.Loaded())
                    {
                        uiInterface.SaveState("-last");
                    }
                    mainMenuManager.OpenMenu();
                    DSPAudioCore.GamePaused();

                    mainMenuManager.AudioMenu();
                    return;
                }
            }

            // Layer toggles work in every executing state, including while paused.
            if (ZInputSystem.Instance.ButtonPressedThisFrame(0, ZInputSystem.GameInput.DisableBG0))
            {
                snesRenderer.disableBG1 = !snesRenderer.disableBG1;
            }
            if (ZInputSystem.Instance.ButtonPressedThisFrame(0, ZInputSystem.GameInput.DisableBG1))
            {
                snesRenderer.disableBG2 = !snesRenderer.disableBG2;
            }
            if (ZInputSystem.Instance.ButtonPressedThisFrame(0, ZInputSystem.GameInput.DisableBG2))
            {
                snesRenderer.disableBG3 = !snesRenderer.disableBG3;
            }
            if (ZInputSystem.Instance.ButtonPressedThisFrame(0, ZInputSystem.GameInput.DisableBG3))
            {
                snesRenderer.disableBG4 = !snesRenderer.disableBG4;
            }
            if (ZInputSystem.Instance.ButtonPressedThisFrame(0, ZInputSystem.GameInput.DisableObj))
            {
                snesRenderer.disableObj = !snesRenderer.disableObj;
            }

            float rewindValue = ZInputSystem.Instance.GetRewindValue();
            float fastForwardValue = ZInputSystem.Instance.GetFFValue();


            MainMenuManager.MainMenuSettings mainMenuSettingsLocal = MainMenuManager.Instance.mainMenuSettings;

            // Indicators are hidden every frame and shown again only by the rewind or fast-forward
            // branch that is active.
            rewind.SetActive(false);
            fastForward.SetActive(false);

            textrewff.gameObject.SetActive(false);

            // Paused or non-Normal: at most one requested frame runs, backgrounds are regenerated,
            // and the method returns before rewind capture, play time, history and frame pacing.
            if (_gamePaused || uiInterface.emuState != EmuUIInterface.EmuState.Normal)
            {
                if(_progressFrame)
                {
                    RunFrame();
                    _progressFrame = false;
                }

                snesRenderer.GenerateBackgrounds();
                DSPAudioCore.GamePaused();
                return;
            }

            // Rewinding needs the button or an analog value, at least one snapshot, and the button
            // having been released since the ring last emptied.
            if ((ZInputSystem.Instance.ButtonPressed(0, ZInputSystem.GameInput.Rewind) || rewindValue > 0.0f)
                && _numRewinds > 0 && !_rewindHeld)
            {
                rewind.SetActive(((int)_speedUpTimer)%2==0);
                DSPAudioCore.GameUnpaused();

                float rewindSpeed = mainMenuSettingsLocal.rewindSpeed;
                // Analog strength is remapped so 0.5 and below give speed 1 and 1.0 gives the full
                // rewindSpeed. For example, with rewindSpeed 3, a strength of 0.75 gives
                // InverseLerp 0.5 and speed 2.
                rewindValue = Mathf.Max(ZInputSystem.Instance.ButtonStrength(0, ZInputSystem.GameInput.Rewind), rewindValue);
                if (rewindValue > 0.0f)
                {
                    rewindValue = Mathf.InverseLerp(0.5f, 1.0f, rewindValue);
                    rewindValue = Mathf.Clamp01(rewindValue);
                    rewindSpeed = Mathf.Lerp(1.0f, mainMenuSettingsLocal.rewindSpeed, rewindValue);
                }

                textrewff.gameObject.SetActive(rewind.activeSelf);
                textrewff.text = "";

                // Playback speed is clamped to 1 to 2.5 times real time. At most one snapshot is
                // loaded per Update, because this is an if and not a loop.
                _timeToRewind += Time.deltaTime * Mathf.Clamp(rewindSpeed, 1.0f, 2.5f);
                _speedUpTimer += rewindSpeed * Time.deltaTime;

                // For example, at a rewindFPS of 30 a snapshot is popped each time 1/30 s (about
                // 0.033 s) of scaled time has built up.
                if (_timeToRewind > (1.0f / mainMenuSettingsLocal.rewindFPS))
                {
                    _curRewindPtr--;
                    if (_curRewindPtr < 0)
                        _curRewindPtr += mainMenuSettingsLocal.numRewindFrames;
                    _rewindStates[_curRewindPtr].LoadState(uiInterface);
                    _numRewinds--;
                    if (_numRewinds == 0)
                    {
                        // The ring is empty, so rewinding stops until the button is released.
                        _rewindHeld = true;
                    }

                    CorePPU.SetDirty();
                    RunFrame();
                    snesRenderer.GenerateBackgrounds();
                    _timeToRewind -= (1.0f / mainMenuSettingsLocal.rewindFPS);
                }
            }
            else
            {
                DSPAudioCore.GameUnpaused();

                if (!ZInputSystem.Instance.ButtonPressed(0, ZInputSystem.GameInput.Rewind))
                {
                    _rewindHeld = false;
                }
                // Snapshots are captured every 1/rewindFPS seconds of play into the current slot,
                // and the pointer wraps at numRewindFrames; for example, pointer 59 in a 60-slot
                // ring moves to 0. The count is capped at the ring size, so the oldest snapshot is
                // overwritten.
                if (mainMenuSettingsLocal != null && mainMenuSettingsLocal.rewindFPS > 0 && mainMenuSettingsLocal.rewindSpeed > 0)
                {
                    _timeToRewind -= Time.deltaTime;
                    if (_timeToRewind < 0.0f)
                    {
                        _timeToRewind += (1.0f / mainMenuSettingsLocal.rewindFPS);
                        _rewindStates[_curRewindPtr].SaveState(uiInterface);
                        _curRewindPtr = (_curRewindPtr + 1) % mainMenuSettingsLocal.numRewindFrames;
                        _numRewinds = Mathf.Min(_numRewinds + 1, mainMenuSettingsLocal.numRewindFrames);
                    }
                }

                if (uiInterface.gameSaveData != null)
                {
                    uiInterface.gameSaveData.playedSeconds += Time.deltaTime;
                }

                UpdateHistoryState();

                _accumulatedDT += Time.deltaTime;
                // Caps the frames run per Update at 5 at normal speed and at (int)ffSpeed while
                // fast-forwarding.
                int numFrames = 5;
                if (ZInputSystem.Instance.ButtonPressed(0, ZInputSystem.GameInput.FastForward) || fastForwardValue > 0.0f)
                {
                    fastForward.SetActive(((int)_speedUpTimer) % 2 == 0);
                    float ffSpeed = 4.0f;
                    // Analog strength maps as for rewind: 0.5 and below give 1.25 times, 1.0 gives
                    // 4 times, and a digital press with no analog value stays at 4.
                    fastForwardValue = Mathf.Max(ZInputSystem.Instance.ButtonStrength(0, ZInputSystem.GameInput.FastForward), fastForwardValue);
                    if (fastForwardValue > 0.0f)
                    {
                        fastForwardValue = Mathf.InverseLerp(0.5f, 1.0f, fastForwardValue);
                        fastForwardValue = Mathf.Clamp01(fastForwardValue);
                        ffSpeed = Mathf.Lerp(1.25f, 4.0f, fastForwardValue);
                    }

                    textrewff.gameObject.SetActive(fastForward.activeSelf);
                    textrewff.text = "";

                    // Scales the whole accumulated time. At 60 fps with a 1/60 s frame and ffSpeed
                    // 4, this gives 0.0667 s, so 4 frames are due and 4 run.
                    _accumulatedDT *= ffSpeed;
                    numFrames = (int)ffSpeed;
                    _speedUpTimer += ffSpeed * Time.deltaTime;
                }

                float targetFPS = IsNTSC ? 60.0f : 50.0f;
                int framesDue = (int)(_accumulatedDT / (1.0f / targetFPS));

                for (int f = 0; f < Mathf.Min(framesDue, numFrames); ++f)
                {
                    RunFrame();
                }
                // The whole due count is subtracted even when the cap ran fewer frames, so a stall
                // does not cause a burst of catch-up later. For example, a 0.2 s hitch at 60 fps
                // makes 12 frames due, runs 5, and drops the other 7.
                _accumulatedDT -= framesDue * (1.0f / targetFPS);

                // Backgrounds are regenerated only when at least one frame ran this Update.
                if (framesDue > 0)
                {
                    snesRenderer.GenerateBackgrounds();
                }
            }
        }
        else
        {
            if (!String.IsNullOrEmpty(mainMenuManager.gameToLoad))
            {
                // Loads the queued game once and clears the name so it is not loaded again on the
                // next Update.
                LoadRom(mainMenuManager.gameToLoad, mainMenuManager.gameLoadLastState);
                mainMenuManager.gameToLoad = "";
            }
        }
    }

    /// <summary>
    /// Called only from the running branch of Update, so time counts only during unpaused Normal
    /// play. Every 20 seconds a snapshot is pushed into tier 0, and when a tier has taken
    /// kNumMemoryStates[j] saves since it last spilled, its oldest entry moves to the next tier.
    /// With tiers of 5, tier 1 gains an entry every 5 saves (100 s), tier 2 every 25 (500 s) and
    /// tier 3 every 125 (2500 s).
    /// </summary>
    private void UpdateHistoryState()
    {
        if (!MainMenuManager.Instance.mainMenuSettings.historyDisabled)
        {
            _currentHistoryState.timeElapsed += Time.deltaTime;
            _currentHistoryState.timer += Time.deltaTime;

            float secondsBetweenSaves = 20.0f;
            if (_currentHistoryState.timer > secondsBetweenSaves)
            {
                _currentHistoryState.timer -= secondsBetweenSaves;
                // These checks cover a new history and one deserialized from a file whose lists
                // may be null.
                if (_currentHistoryState.group == null)
                {
                    _currentHistoryState.group = new List<MemoryStateGroup>();
                }
                if (_currentHistoryState.group.Count == 0)
                {
                    _currentHistoryState.group.Add(new MemoryStateGroup());
                }
                if (_currentHistoryState.group[0].states == null)
                {
                    _currentHistoryState.group[0].states = new List<SNESMemoryState>();
                }

                bool saveInOne = false;
                int j = 0;
                // A null placeholder takes the newest position in tier 0 and is filled after the
                // cascade, possibly with an object recycled from further down.
                _currentHistoryState.group[0].states.Insert(0, null);
                SNESMemoryState shiftDown = null;
                SNESMemoryState finalSave = null;
                while (!saveInOne && j < kNumMemoryStates.Length)
                {
                    if (_currentHistoryState.group.Count <= j)
                    {
                        _currentHistoryState.group.Add(new MemoryStateGroup());
                    }
                    MemoryStateGroup group = _currentHistoryState.group[j];
                    if (group.states == null)
                    {
                        group.states = new List<SNESMemoryState>();
                    }

                    if (shiftDown != null)
                    {
                        group.states.Insert(0, shiftDown);
                        shiftDown = null;
                    }

                    // This tier is due to spill: its oldest state is carried to the next tier's
                    // front and the loop continues there.
                    if (group.numIter >= kNumMemoryStates[j])
                    {
                        group.numIter = 0;
                        shiftDown = group.states[group.states.Count - 1];
                        group.states.RemoveAt(group.states.Count - 1);
                        ++j;
                    }
                    else
                    {
                        // The tier is not due: it is trimmed back to capacity if the insertion
                        // overfilled it, the removed state is kept for reuse, and the cascade
                        // stops.
                        if (group.states.Count > kNumMemoryStates[j])
                        {
                            finalSave = group.states[group.states.Count - 1];
                            group.states.RemoveAt(group.states.Count - 1);
                        }
                        ++group.numIter;
                        saveInOne = true;
                    }
                }

                // If all four tiers spilled, the oldest state of the last tier leaves the history
                // and is reused.
                if (shiftDown != null)
                {
                    finalSave = shiftDown;
                }
                // Reusing a dropped snapshot keeps its already allocated buffers; a new one is
                // created and initialized only when nothing was dropped.
                if (finalSave != null)
                {
                    _currentHistoryState.group[0].states[0] = finalSave;
                }
                else
                {
                    _currentHistoryState.group[0].states[0] = new SNESMemoryState();
                    _currentHistoryState.group[0].states[0].Initialize(uiInterface);
                }

                // Captured with a screenshot and the total play time, so history entries can show
                // both.
                _currentHistoryState.group[0].states[0].SaveState(uiInterface, true, _currentHistoryState.timeElapsed);

                int numStates = 0;
                foreach (MemoryStateGroup group in _currentHistoryState.group)
                {
                    numStates += group.states.Count;
                }
                Debug.Log("SAVED. " + numStates);
            }
        }
    }

    /// <summary>
    /// Returns new lists holding the same snapshot objects, one list per tier, in tier order and
    /// newest first within each. timeElapsed is left unchanged when there is no history.
    /// </summary>
    public List<List<EmuUIInterface.MemoryState>> GetHistorySlots(ref float timeElapsed)
    {
        List<List<EmuUIInterface.MemoryState>> ret = new List<List<EmuUIInterface.MemoryState>>();
        if (_currentHistoryState != null && _currentHistoryState.group != null)
        {
            timeElapsed = _currentHistoryState.timeElapsed;
            foreach (MemoryStateGroup group in _currentHistoryState.group)
            {
                List<EmuUIInterface.MemoryState> groupStates = new List<EmuUIInterface.MemoryState>();
                foreach (SNESMemoryState state in group.states)
                {
                    groupStates.Add(state);
                }
                ret.Add(groupStates);
            }
        }

        return ret;
    }

    public void UpdateROMSpeed()
    {
        CPUCore65c816.SetROMSpeed(CorePPU.IsFastMemorySpeed());
    }
    /// <summary>
    /// Runs one frame. It first applies debug flags and any overclock change. Unless this is the
    /// first frame, it signals or clears NMI according to bit 0x80 of the PPU's NMI/IRQ value and
    /// runs the vblank lines through the last line. It then starts the new frame, refreshes mod
    /// data if the scene changed, and runs the visible lines with HDMA, so the finished picture is
    /// ready when it returns.
    /// </summary>
    private void RunFrame()
    {
        if (_multiFrameDebug > 0)
        {
            enableDebugCPU = true;
            fullDebugLogs = true;
        }
        if (_frameDebug)
        {
            writer = System.IO.File.CreateText("frame_cpu_output.txt");
            enableDebugCPU = true;
            fullDebugLogs = true;
        }

        if (uiInterface.GetGlobalMaterialSceneData() != null)
        {
            float overclock = uiInterface.GetGlobalMaterialSceneData().sceneInfo.overclockRatio;
            // When the game settings disable the enhancement overclock, the target becomes 1,
            // which also brings a raised clockSpeedRatio back to 1, for example from 1.5.
            if (mainMenuManager.GetGameSettings() != null && mainMenuManager.GetGameSettings().disEnhanceOC)
            {
                overclock = 1.0f;
            }
            if (overclock > 0.0f && Mathf.Abs(clockSpeedRatio - overclock) > float.Epsilon)
            {
                clockSpeedRatio = overclock;
                CPUCoreSPC700.ResetSampleGeneratedPointer();
            }
        }
        UpdateROMSpeed();

        CorePPU.UpdateInput();

        IsOverscan = CorePPU.IsOverscan();
        int numLines = IsOverscan ? kVBlankLineOverscan : kVBlankLine;
        int lastLine = IsNTSC ? kLastLineNTSC : kLastLinePAL;

        if (!_firstFrame)
        {
            _inVBlank = true;
            if ((CorePPU.GetNmiIrqValue() & 0x80) != 0)
            {
                CPUCore65c816.NMIPending();
            }
            else
            {
                CPUCore65c816.NMILow();
            }
            CorePPU.StartVBlank();

            for (int l = numLines; l <= lastLine; ++l)
            {
                _lineNo = l;
                _renderLineNo = l;
                ExecuteLine(_lineNo, false);
                CPUCoreSPC700.UpdateAudioDSP();
            }
            CorePPU.UpdateJoypadTiming();

            _frameNo++;
        }
        _firstFrame = false;
        _inVBlank = false;
        _renderLineNo = 0;
        _lineNo = 0;

        // The PPU receives the main cycle counter by reference at the frame boundary.
        CorePPU.NewFrame(ref _cur65816Cycle);
        CPUCore65c816.ClearNMILow();
        ModData.SceneData prevSceneData = uiInterface.GetCurSceneData();
        uiInterface.CalculateCurSceneData();
        // Compared by reference, so the renderer cache is cleared only when the scene data object
        // itself changes.
        if (uiInterface.GetCurSceneData() != prevSceneData)
            RefreshModData();

        for (int i = 0; i < numLines; ++i)
        {
            _lineNo = i;
            _renderLineNo = i;
            ExecuteLine(_lineNo, true);
            CPUCoreSPC700.UpdateAudioDSP();
        }

        if (_frameDebug)
        {
            snesRenderer.OutputPPUFrame(writer);
            enableDebugCPU = false;
            fullDebugLogs = false;
            writer.Close();
            writer = null;
            _frameDebug = false;
        }

        if (_multiFrameDebug > 0)
        {
            _multiFrameDebug--;
            if (_multiFrameDebug == 0)
            {
                snesRenderer.OutputPPUFrame(writer);
                enableDebugCPU = false;
                fullDebugLogs = false;
                writer.Close();
                writer = null;
            }
        }

        FlushTraceLogs();
    }

    private int SetupIrq(int lineNo)
    {
        int offset = 0;
        if ((CorePPU.GetNmiIrqValue() & 0x20) != 0 && CorePPU.GetIrqVValue() == lineNo)
        {
            int irqH = CorePPU.GetIrqHValue();
            if ((CorePPU.GetNmiIrqValue() & 0x10) != 0 && irqH > 0)
            {
                if (irqH < 340)
                {
                    offset = (kCyclesPerScanline * irqH / 339);
                }
            }
            else
            {
                CPUCore65c816.IRQPending();
            }
        }
        else
        {
            if ((CorePPU.GetNmiIrqValue() & 0x20) == 0 && (CorePPU.GetNmiIrqValue() & 0x10) == 0x10)
            {
                int irqH = CorePPU.GetIrqHValue();
                if (irqH > 0)
                {
                    if (irqH < 340)
                    {
                        offset = (kCyclesPerScanline * irqH / 339);
                    }
                }
                else
                {
                    CPUCore65c816.IRQPending();
                }
            }
        }
        return offset;
    }

    public bool IsInVBlank()
    {
        int numLines = IsOverscan ? kVBlankLineOverscan : kVBlankLine;
        if (_lineNo == (numLines - 1) && GetPixelNo() > 335)
        {
            return true;
        }
        return _inVBlank;
    }

    /// <summary>
    /// Same early window as IsInVBlank, but false during the vblank lines themselves.
    /// </summary>
    public bool AlmostVBlank()
    {
        int numLines = IsOverscan ? kVBlankLineOverscan : kVBlankLine;
        if (_lineNo == (numLines - 1) && GetPixelNo() > 335)
        {
            return true;
        }
        return false;
    }


    public int GetLineNo()
    {
        return _lineNo;
    }

    public int GetRenderLineNo()
    {
        return _renderLineNo + (GetPixelNo() > 128 ? 1 : 0);
    }

    public int GetNumLines()
    {
        if (!IsOverscan)
            return kVBlankLine;
        return kVBlankLineOverscan;
    }

    public int GetFrameNo()
    {
        return _frameNo;
    }

    /// <summary>
    /// Integer division of the CPU core's cycle count; for example, 1112 cycles is pixel 278.
    /// </summary>
    public int GetPixelNo()
    {
        return CPUCore65c816.GetCurCycles() / 4;
    }

    public bool IsInHBlank()
    {
        return CPUCore65c816.GetCurCycles() > kRightEdgeCycle;
    }

    public bool CanExecuteNMI()
    {
        return IsInVBlank();
    }

    public bool JoypadAutoreadInProgress()
    {
        return CorePPU.JoypadAutoreadInProgress();
    }

    /// <summary>
    /// Runs one scanline. The budget is chosen, scaled by both clock ratios, and the main CPU is
    /// run to cycle 1112. HDMA then runs for the previous line index, the CPU is run to the full
    /// budget, the SPC700 catches up and IRQs are processed, and finally the budget is subtracted
    /// from both counters.
    /// </summary>
    private void ExecuteLine(int lineNo, bool executeHDMA)
    {
        int numCycles = kCyclesPerScanline;
        // The first line of frame 0 runs 8 cycles longer, 1372 in total.
        if (lineNo == 0 && _frameNo == 0)
        {
            numCycles = kCyclesPerScanline + 8;
        }
        else
        {
            if (IsNTSC)
            {
                if (!CorePPU.IsInterlace() && ((_frameNo % 2) == 1) && lineNo == kVBlankLineOverscan)
                {
                    numCycles = 1360;
                }
            }
            else
            {
                if (CorePPU.IsInterlace() && ((_frameNo % 2) == 1) && lineNo == kLastLinePAL)
                {
                    numCycles = 1368;
                    // This is the cycles in PAL, it is kCyclesPerScanline + 4 ( or numCycles+4 );
                }
            }
        }

        // Each scaling truncates to an integer; for example, 1364 * 1.5 gives 2046. The 1112-cycle
        // HDMA stop point is not scaled.
        if (Mathf.Abs(clockSpeedRatio - 1.0f) > float.Epsilon)
        {
            numCycles = (int)(numCycles * clockSpeedRatio);
        }
        if (Mathf.Abs(clockSpeedRatio65816Only - 1.0f) > float.Epsilon)
        {
            numCycles = (int)(numCycles * clockSpeedRatio65816Only);
        }

        int cyclesElapsed = 0;
        int dramRefreshPos = 514;
        // The WRAM refresh is handed cycle position 514 of this line.
        CPUCore65c816.ExecuteWRAMRefresh(ref _cur65816Cycle, _lineNo, dramRefreshPos);

        int beforeHDMACyclesToExecute = kRightEdgeCycle;
        CPUCore65c816.ExecuteInstructionsMainCPU(
            ref _cur65816Cycle, ref cyclesElapsed, ref _curSPC700Cycle, beforeHDMACyclesToExecute, _frameNo, lineNo);

        if (executeHDMA)
        {
            CorePPU.UpdateHDMA(_lineNo - 1, ref _cur65816Cycle);
            
        }

        CPUCore65c816.ExecuteInstructionsMainCPU(
            ref _cur65816Cycle, ref cyclesElapsed, ref _curSPC700Cycle, numCycles, _frameNo, lineNo);
        CPUCore65c816.ExecuteInstructionsSPC700(ref _cur65816Cycle, ref _curSPC700Cycle);
        CPUCore65c816.ProcessIRQ(_lineNo, ref cyclesElapsed, 339);

        // Carries overshoot forward: a CPU that stopped at cycle 1370 against a budget of 1364
        // starts the next line at 6.
        _cur65816Cycle -= numCycles;
        _curSPC700Cycle -= (numCycles * 100);
        _renderLineNo++;
    }

    /// <summary>
    /// Clears the renderer cache and regenerates the backgrounds with no mod scene data, then
    /// restores modData and hands the current scene back to the renderer.
    /// </summary>
    public void RefreshVisualsNoLighting()
    {
        snesRenderer.ClearCache();
        ModData temp = modData;
        modData = null;
        snesRenderer.UpdateModData(null);
        snesRenderer.GenerateBackgrounds();
        modData = temp;
        snesRenderer.UpdateModData(uiInterface.GetCurSceneData());
    }

    public void RefreshVisuals()
    {
        snesRenderer.GenerateBackgrounds();
    }

    /// <summary>
    /// The cache is cleared before the new scene data is set, so backgrounds cached under the old
    /// scene are not reused.
    /// </summary>
    public void RefreshModData()
    {
        snesRenderer.ClearCache();
        snesRenderer.UpdateModData(uiInterface.GetCurSceneData());
    }

    /// <summary>
    /// Creates cpu_output.txt on first use, which replaces any existing file of that name, then
    /// appends the line whether or not CPU debugging is enabled.
    /// </summary>
    public void OutputDebug(string st)
    {
        if (writer == null)
        {
            writer = System.IO.File.CreateText("cpu_output.txt");
        }
        writer.WriteLine(st);
    }
}
