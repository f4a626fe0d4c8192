/*
 * Shows one source sample with its list of replacement entries. InitAudioReplace looks up or
 * creates the ModData.AudioReplaceData for the sample's hash, pads the mod list and the source's
 * AudioReplaceDataSrc list to equal length, and builds one AudioReplaceEntry row per index pair.
 * It also prints the sample's ADSR1, PC and SP values in hex and draws the first 512 decoded BRR
 * samples as a 512x128 waveform. NewEntry and DelEntry change both lists at the same index before
 * rebuilding rows. The overlay plays the original sample while rows play replacements, and each
 * side's play button resets the other's icons.
 */
using System;
using System.Numerics;
using System.Collections.Generic;
using System.Linq;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class AudioReplaceOverlay : MonoBehaviour
{
    public TextMeshProUGUI sampleName;
    public TextMeshProUGUI pitchText;
    public TextMeshProUGUI pcText;
    public TextMeshProUGUI spText;
    public AudioReplaceEntry replaceEntry;
    public ScrollViewControls scrollViewControls;
    public ModAudioManager modAudioManager;
    public RawImage waveImage;
    public GameObject playImage;
    public GameObject stopImage;
    /// <summary>
    /// Rows cloned from replaceEntry, which itself stays hidden as the template.
    /// </summary>
    private List<AudioReplaceEntry> entries = new List<AudioReplaceEntry>();
    
    private ModData.AudioReplaceData replaceData;
    private AudioSourceData replaceSrc;
    private bool isPlaying;

    /// <summary>
    /// Registers with MainMenuManager's overlay list and always opens showing the play icon.
    /// </summary>
    private void OnEnable()
    {
        MainMenuManager.Instance.overlays.Add(gameObject);
        isPlaying = false;
        playImage.SetActive(!isPlaying);
        stopImage.SetActive(isPlaying);
    }

    public void InitAudioReplace(uint2 hash, AudioSourceData dataSrc)
    {
        if (!MainMenuManager.Instance.modData.audioReplaceData.ContainsKey(hash))
        {
            MainMenuManager.Instance.modData.audioReplaceData.Add(hash, new ModData.AudioReplaceData());
        }
        replaceData = MainMenuManager.Instance.modData.audioReplaceData[hash];
        replaceSrc = dataSrc;
        // A new entry starts with one default mod replacement and one blank source entry, and any
        // existing source list is replaced.
        if (replaceData.data == null)
        {
            replaceData.data = new List<ModData.AudioReplace>();
            dataSrc.audioReplaceData = new List<AudioReplaceDataSrc>();
            dataSrc.audioReplaceData.Add(new AudioReplaceDataSrc());
        }
        // Padding both ways keeps index i valid in both lists, e.g. 3 mod entries and 1 source
        // entry gain 2 blank source entries.
        while (replaceData.data.Count < dataSrc.audioReplaceData.Count)
        {
            ModData.AudioReplace a = new ModData.AudioReplace();
            replaceData.data.Add(a);
            a.InitDefault();
        }
        while (dataSrc.audioReplaceData.Count < replaceData.data.Count)
        {
            dataSrc.audioReplaceData.Add(new AudioReplaceDataSrc());
        }
        
        replaceEntry.gameObject.SetActive(false);
        RefreshList();
        sampleName.text = dataSrc.audioName;
        // Each value gets a trailing space, e.g. ADSR1 values 143 and 224 show as "ADSR1: 8F E0 ";
        // a null or empty list leaves the label blank.
        string adsrHex = "";
        if (dataSrc.adsr1 != null)
        {
            foreach (int n in dataSrc.adsr1)
            {
                adsrHex += n.ToString("X2") + " ";
            }
        }
        pitchText.text = string.IsNullOrEmpty(adsrHex) ? "" : ("ADSR1: " + adsrHex);

        string pcHex = "";
        if (dataSrc.spcPCValues != null)
        {
            foreach (int n in dataSrc.spcPCValues)
            {
                pcHex += n.ToString("X4") + " ";
            }
        }
        pcText.text = string.IsNullOrEmpty(pcHex) ? "" : ("PC: " + pcHex);
        string spHex = "";
        if (dataSrc.spcSPValues != null)
        {
            foreach (int n in dataSrc.spcSPValues)
            {
                spHex += n.ToString("X4") + " ";
            }
        }
        spText.text = string.IsNullOrEmpty(spHex) ? "" : ("SP: " + spHex);

        int[] data = ((ZSNESUIInterface)MainMenuManager.Instance.uiInterface).GetBRRDecodedData(dataSrc.brrData, dataSrc.brrLoopData);
        Debug.Log("Decoded Data: " + data.Length);
        Color[] colorData = new Color[128*512];
        Array.Fill(colorData, Color.black);

        // min and max start at 0, so the range always includes zero, and an all-zero sample draws
        // a flat line on row 0.
        float min = 0;
        float max = 0;
        for (int i=0; i<data.Length && i<512; ++i)
        {
            min = Mathf.Min(min, data[i]);
            max = Mathf.Max(max, data[i]);
        }
        Debug.Log("Min Max: " + min + " " + max);

        for (int i=0; i<data.Length && i<512; ++i)
        {
            // Maps each sample to a row from 0 to 127 at column i; with min -1000 and max 3000, a
            // value of 1000 lands on row 63. Texture rows count up from the bottom, so larger
            // values draw higher.
            int index = (int)(Mathf.InverseLerp(min, max, data[i]) * 127.0f);
            colorData[i + (index * 512)] = Color.white;
        }

        Texture2D texture = new Texture2D(512, 128);
        texture.filterMode = FilterMode.Point;
        texture.wrapMode = TextureWrapMode.Clamp;
        texture.SetPixels(colorData);
        texture.Apply();
        // The previous waveform texture is destroyed before the new one replaces it.
        Destroy(waveImage.texture);
        waveImage.texture = texture;
    }
    
    /// <summary>
    /// Destroys the current rows and creates one per index, passing source entry i with mod entry
    /// i, so both lists must have the same count.
    /// </summary>
    void RefreshList()
    {
        foreach (var entry in entries)
        {
            if (entry != null)
            {
                Destroy(entry.gameObject);
            }
        }
        scrollViewControls.Reset();
        for (int i=0; i<replaceData.data.Count; ++i)
        {
            AudioReplaceEntry entry = Instantiate(replaceEntry, replaceEntry.transform.parent);
            entry.gameObject.SetActive(true);
            entry.Init(replaceSrc.audioReplaceData[i], replaceData.data[i], replaceSrc);
            entries.Add(entry);
            ScrollViewControlEntry controlEntry = entry.GetComponent<ScrollViewControlEntry>();
            controlEntry.Init(i);
            scrollViewControls.entries.Add(controlEntry);
        }
        scrollViewControls.UpdateSelectedEntry();
    }

    /// <summary>
    /// Writes the original decoded BRR sample, not a replacement, as a mono clip at a fixed 32000
    /// Hz to loadPath/audioName.wav, overwriting any file of that name.
    /// </summary>
    public void Export()
    {
        int[] data = ((ZSNESUIInterface)MainMenuManager.Instance.uiInterface).GetBRRDecodedData(replaceSrc.brrData, replaceSrc.brrLoopData);
        float[] samples = new float[data.Length];
        for (int i=0; i<data.Length; ++i)
        {
            samples[i] = Mathf.Clamp(data[i] / 32767.0f, -1.0f, 1.0f);
        }
        AudioClip clip = AudioClip.Create("Clip", data.Length, 1, 32000, false);
        clip.SetData(samples, 0);
        byte[] bytes = WavUtility.FromAudioClip(clip);
        System.IO.File.WriteAllBytes(MainMenuManager.Instance.mainMenuSettings.loadPath + "/" + replaceSrc.audioName + ".wav", bytes);
    }

    void OnDisable()
    {
        MainMenuManager.Instance.overlays.Remove(gameObject);
        modAudioManager.StopAudio();
    }

    /// <summary>
    /// Escape closes this overlay and resumes the game.
    /// </summary>
    private void Update()
    {
        if (ZInputSystem.Instance.EscapePressed(false))
        {
            gameObject.SetActive(false);
            MainMenuManager.Instance.ContinueGame();
        }
        ZInputSystem.Instance.AcceptPressedUI();
    }

    public void OnClose()
    {
        gameObject.SetActive(false);
    }

    public void NewEntry()
    {
        AudioReplaceDataSrc a = new AudioReplaceDataSrc();
        replaceSrc.audioReplaceData.Add(a);
        ModData.AudioReplace d = new ModData.AudioReplace();
        replaceData.data.Add(d);
        d.InitDefault();
        RefreshList();
    }

    /// <summary>
    /// Removes the selected index from both lists together; a selection past the end does nothing.
    /// </summary>
    public void DelEntry()
    {
        int index = scrollViewControls._curEntry;
        if (replaceSrc.audioReplaceData.Count > index)
        {
            replaceSrc.audioReplaceData.RemoveAt(index);
            replaceData.data.RemoveAt(index);
            RefreshList();
        }
    }

    public void StopAudio()
    {
        modAudioManager.StopAudio();
        isPlaying = false;
        playImage.SetActive(!isPlaying);
        stopImage.SetActive(isPlaying);
    }

    /// <summary>
    /// Toggles playback of the original sample and then resets every row's play flag and icon.
    /// </summary>
    public void PlayAudio()
    {
        if (isPlaying)
        {
            modAudioManager.StopAudio();
        }
        else
        {
            modAudioManager.PlayAudio(replaceSrc);
        }
        isPlaying = !isPlaying;
        playImage.SetActive(!isPlaying);
        stopImage.SetActive(isPlaying);
        foreach (var entry in entries)
        {
            if (entry != null)
            {
                entry.StopWaveAudio();
            }
        }
    }
}
