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
        if (MainMenuManager.Instance.modData == null)
        {
            MainMenuManager.Instance.modData = uiInterface.GetAudioModData() ?? uiInterface.GetModData();
        }
        if (MainMenuManager.Instance.modData == null)
        {
            MainMenuManager.Instance.modData = new ModData();
            uiInterface.SetModData(MainMenuManager.Instance.modData);
        }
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
