using System;
using System.Collections.Generic;
using UnityEngine;
public abstract class EmuUIInterface : MonoBehaviour
{
    [Serializable] public class CheatCode { }
    [Serializable] public class CheatCodeList { }
    [Serializable] public abstract class MemoryState
    {
        public abstract void Initialize(EmuUIInterface uiInterface);
        public abstract void SaveState(EmuUIInterface uiInterface, bool saveScreenshot = false, float timerVal = 0.0f);
        public abstract void LoadState(EmuUIInterface uiInterface);
        public abstract float GetTimerValue();
        public abstract Texture2D GetScreenshot();
    }
    [Serializable] public class SaveData { }
    [Serializable] public class GameSpecificData { }
    public class TileData { }
    public enum EmuState { Normal, PerspectiveMod, SaveStateSelect }
    [Serializable] public class AdditionalSaveInfo { }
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
