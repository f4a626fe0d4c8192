using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;

/// <summary>
/// Sound side of the audio tools: capture of the samples the game plays, the overlay for one
/// captured sample, and the previews it plays (the decoded game sample through the audio callback,
/// a replacement through this object's AudioSource).
/// </summary>
public class ModAudioManager : MonoBehaviour
{
    public AudioReplaceOverlay audioReplaceOverlay;
    public MainMenuMenuEntry[] sampleEntries;
    List<uint2> sampleHashes = new List<uint2>();

    /// <summary>
    /// Starts or ends capture. Samples are recorded into the mod project only while a mod is set,
    /// so the mod the overlay edits is the one in use, or a new empty one that is set.
    /// </summary>
    public void ToggleAudioCapture()
    {
        EmuUIInterface uiInterface = MainMenuManager.Instance.uiInterface;
        if (uiInterface.IsInAudioCaptureMode())
        {
            uiInterface.EndAudioCapture();
            return;
        }
        MainMenuManager.Instance.modUIManager.SetEditModData(uiInterface.GetAudioModData() ?? uiInterface.GetModData());
        uiInterface.GetProjectData();
        uiInterface.StartAudioCapture();
    }

    /// <summary>
    /// Opens the overlay for a captured sample, keyed by its hash in the mod project.
    /// </summary>
    public void OpenAudioReplace(uint2 hash)
    {
        audioReplaceOverlay.gameObject.SetActive(true);
        audioReplaceOverlay.InitAudioReplace(hash, MainMenuManager.Instance.modProject.audioSources[hash]);
    }

    /// <summary>
    /// Lists the samples captured so far in the Edit menu's sample sub-menu, as CheatCodeRefresh
    /// lists the cheat favourites; the places after them show their number.
    /// </summary>
    public void SampleEntryRefresh()
    {
        sampleHashes.Clear();
        ModProjectData project = MainMenuManager.Instance.modProject;
        if (project != null && project.audioSources != null)
        {
            foreach (var source in project.audioSources)
            {
                if (sampleHashes.Count < sampleEntries.Length)
                {
                    sampleEntries[sampleHashes.Count].text.text = source.Value.audioName;
                    sampleHashes.Add(source.Key);
                }
            }
        }
        for (int i = sampleHashes.Count; i < sampleEntries.Length; i++)
        {
            sampleEntries[i].text.text = i.ToString() + ".";
        }
    }

    public void OpenSampleEntry(MainMenuMenuEntry entry)
    {
        int i = System.Array.IndexOf(sampleEntries, entry);
        if (i < sampleHashes.Count)
            OpenAudioReplace(sampleHashes[i]);
    }

    // In the menu, the sample sub-menu follows the capture.
    void Update()
    {
        if (MainMenuManager.Instance.IsInMenu())
            SampleEntryRefresh();
    }

    public void PlayAudio(AudioSourceData data)
    {
        MainMenuManager.Instance.uiInterface.PlayAudio(data);
    }

    public void StopAudio()
    {
        MainMenuManager.Instance.uiInterface.StopAudio();
    }

    /// <summary>
    /// Plays a replacement's samples at its sample rate, shifted by its pitch adjustment in
    /// semitones and at its volume; a loop point repeats the sample.
    /// </summary>
    public void PlayWaveAudio(ModData.AudioReplace data, AudioSourceData srcData)
    {
        if (data.audioData == null || data.audioData.Length == 0)
        {
            return;
        }
        float[] samples = new float[data.audioData.Length];
        for (int i = 0; i < samples.Length; i++)
        {
            samples[i] = data.audioData[i] / 32768.0f;
        }
        AudioClip clip = AudioClip.Create(srcData.audioName, samples.Length, 1, data.sampleRate, false);
        clip.SetData(samples, 0);
        AudioSource source = GetComponent<AudioSource>();
        source.clip = clip;
        source.pitch = Mathf.Pow(1.059462f, data.pitchAdj);
        source.volume = data.volAdj;
        source.loop = data.loopPoint > -1;
        source.Play();
    }

    public void StopWaveAudio()
    {
        GetComponent<AudioSource>().Stop();
    }

    /// <summary>
    /// The engine's audio callback: the decoded game sample that PlayAudio started is written into
    /// the output.
    /// </summary>
    void OnAudioFilterRead(float[] data, int channels)
    {
        MainMenuManager.Instance.uiInterface.PopulateAudio(data, channels);
    }
}
