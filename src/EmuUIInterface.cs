/*
 * Defines the abstract base that the UI talks to for emulator work. It nests serializable types
 * for cheats, save data and per-game data, an abstract MemoryState that saves and restores a
 * snapshot, and tile data. Its concrete members keep the cheat list and the mod project: AddCode
 * merges codes into cheatCodes by description, SaveCheatCodes writes that list as JSON into the
 * folder GetSaveDataPathForSave gives, and GetProjectData and ClearProjectData create and drop the
 * project held on MainMenuManager.Instance. All emulator-specific work, including loading, save
 * states, rewind, audio capture, tiles and scenes, is left to abstract methods that a concrete
 * subclass must supply.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
public abstract class EmuUIInterface : MonoBehaviour
{
    /// <summary>
    /// One named cheat that holds one or more codes; AddCode groups codes under a shared
    /// description, and enabled and favorite start false.
    /// </summary>
    [Serializable]
    public class CheatCode
    {
        public string description;
        public List<string> cheatCodes;
        public bool enabled;
        public bool favorite;
    }
    /// <summary>
    /// Wraps the list in a class so JsonUtility can serialize it in SaveCheatCodes.
    /// </summary>
    [Serializable]
    public class CheatCodeList
    {
        public List<CheatCode> codes;
    }
    [Serializable] public abstract class MemoryState
    {
        public abstract void Initialize(EmuUIInterface uiInterface);
        public abstract void SaveState(EmuUIInterface uiInterface, bool saveScreenshot = false, float timerVal = 0.0f);
        public abstract void LoadState(EmuUIInterface uiInterface);
        public abstract float GetTimerValue();
        public abstract Texture2D GetScreenshot();
    }
    [Serializable]
    public class SaveData
    {
        public Dictionary<string, GameSpecificData> data;
    }
    [Serializable]
    public class GameSpecificData
    {
        public int saveSlot;
        public float playedSeconds;
        public int timesLoaded;
        public bool enhancementsDisabled;
    }
    public class TileData
    {
        public Vector3 centerPos;
        public Vector3 scale;
        public int tileRes;
        public Color[] tiles;
        public Color[] tilesPal;
        public int[] tilesInt;
        public int[] colIdx;
        public uint crcValue;
    }
    public enum EmuState { Normal, PerspectiveMod, SaveStateSelect }
    [Serializable] public class AdditionalSaveInfo { }

    public MainMenuManager mainMenuManager;
    /// <summary>
    /// Both start as empty arrays, so code reading them sees zero maps instead of null until
    /// something assigns them.
    /// </summary>
    public Texture[] normalMaps = new Texture[0];
    public Texture[] textureMaps = new Texture[0];

    public EmuState emuState { get; set; } = EmuState.Normal;
    public SaveData saveData { get; set; }
    public GameSpecificData gameSaveData { get; set; }
    /// <summary>
    /// Starts empty; AddCode appends to it, and SaveCheatCodes writes it whole.
    /// </summary>
    public List<CheatCode> cheatCodes { get; set; } = new List<CheatCode>();
    public bool inEditMenu { get; set; }
    public bool inPerspectiveEdit { get; set; }

    /// <summary>
    /// Matches on exact description and stops at the first match. A matching cheat gets the code
    /// unless it already holds it; otherwise a new cheat holding only this code is appended.
    /// Example: AddCode("Lives","A") twice, then AddCode("Lives","B"), leaves one cheat holding A
    /// and B.
    /// </summary>
    public void AddCode(string description, string code)
    {
        foreach (CheatCode cheat in cheatCodes)
        {
            if (cheat.description == description)
            {
                if (!cheat.cheatCodes.Contains(code))
                {
                    cheat.cheatCodes.Add(code);
                }
                return;
            }
        }
        CheatCode newCheat = new CheatCode();
        newCheat.description = description;
        newCheat.cheatCodes = new List<string>();
        newCheat.cheatCodes.Add(code);
        cheatCodes.Add(newCheat);
    }

    public void SaveCheatCodes()
    {
        // Nothing is written unless a RomLoader instance exists and has ROM info.
        if (RomLoader.Instance != null && RomLoader.Instance.romInfo != null)
        {
            // Example: for a ROM file "Game.sfc" the list goes to Game.zcht inside the folder from
            // GetSaveDataPathForSave; WriteAllText replaces any earlier file.
            string filename = GetSaveDataPathForSave(RomLoader.Instance.romInfo.filename) + "/" + Path.GetFileNameWithoutExtension(RomLoader.Instance.romInfo.filename) + ".zcht";
            CheatCodeList list = new CheatCodeList();
            list.codes = cheatCodes;
            File.WriteAllText(filename, JsonUtility.ToJson(list));
        }
    }

    /// <summary>
    /// Creates the project lazily on MainMenuManager.Instance, so every caller gets the same object
    /// until ClearProjectData runs.
    /// </summary>
    public ModProjectData GetProjectData()
    {
        if (MainMenuManager.Instance.modProject == null)
        {
            MainMenuManager.Instance.modProject = new ModProjectData();
        }
        return MainMenuManager.Instance.modProject;
    }

    /// <summary>
    /// Only the reference is dropped, so the next GetProjectData starts a new, empty project.
    /// </summary>
    public void ClearProjectData()
    {
        MainMenuManager.Instance.modProject = null;
    }

    public abstract AdditionalSaveInfo GetEmuSpecificSaveInfo();
    public abstract void SetSaveInfo(AdditionalSaveInfo saveInfo);
    public abstract int[] GetColorPalettes();
    public abstract Color GetColorFromPalette(int colValue);
    public abstract bool IsRomLoaded();
    public abstract ModData GetModData();
    public abstract ModData GetAudioModData();
    public abstract void StartAudioCapture();
    public abstract void EndAudioCapture();
    public abstract void OnControllerDisconnected();
    public abstract bool IsInAudioCaptureMode();
    public abstract string GetSaveDataPathForLoad(string fileName);
    public abstract string GetSaveDataPathForSave(string fileName);
    public abstract void PlayAudio(AudioSourceData data);
    public abstract void StopAudio();
    public abstract void PopulateAudio(float[] data,int numChannels);
    public abstract void ContinueGame();
    public abstract bool IsGameRunning();
    public abstract void LoadNewGame();
    public abstract void ResetGame();
    public abstract void SaveState(string slotPostfix = "");
    public abstract void LoadState(string slotPostfix = "");
    public abstract void LoadStateFilename(string filename);
    public abstract void SetupSaveFrames(MainMenuManager manager);
    public abstract List<List<MemoryState>> GetHistorySaveSlots(ref float timeElapsed);
    public abstract int GetNumRewindFrames();
    public abstract Texture GetRewindPreviewFrame(int frameNo);
    public abstract void LoadRewindFrame(int frameNo);
    public abstract void LoadHistoryFrame(MemoryState memState);
    public abstract Texture GetHistoryPreviewFrame(int frameNo);
    public abstract void RefreshVisuals();
    public abstract void RefreshVisualsWithNoLighting();
    public abstract void SetModData(ModData modData);
    public abstract void SetAudioModData(ModData modData);
    public abstract void RefreshModData();
    public abstract string ConvertCheatCode(string c);
    public abstract void LoadCheatCodes();
    public abstract void ImportCheatCodes(string importName);
    public abstract void ApplyCheatCodes();
    public abstract string GetGameTitle(byte[] data);
    public abstract string GetGameInfo(byte[] data);
    public abstract bool HasEnhancement(byte[] data);
    public abstract string GetGameStats(string filename);
    public abstract Texture GetLoadImage(string filename);
    public abstract void SetDefaultSaveInfo();
    public abstract void SetSpriteAcc(bool turnOn);
    public abstract void LogSpriteAccIfOn();
    public abstract List<TileData> GetTiles(int bgNo,Vector3 camPos,int lineNo);
    public abstract ModData.SceneData GetCurSceneData();
    public abstract ModData.SceneInfo GetCurSceneInfo();
    public abstract ModData.SceneData GetGlobalMaterialSceneData();
    public abstract ModData.SceneData GetDetectedSceneData();
    public abstract void SetCurrentScene(string scene);
    public abstract (string,DateTime,Texture2D) GetSaveSlotData(string slotPostfix);
    public abstract (string,DateTime,Texture2D) GetSaveSlotDataFilename(string filename);
    public abstract void CalculateCurSceneData();
}
