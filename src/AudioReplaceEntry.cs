/*
 * Edits one replacement sample in a list row. Init copies a ModData.AudioReplace into the input
 * fields and toggles, and UpdateText, EnvToggleSet and the pitch buttons write user edits back
 * into that same object. Imported WAV audio is kept twice: as the working short[] in data and as
 * an unblended int[] copy in dataSrc. UpdateLoopBlend rebuilds the working array from that copy
 * whenever the blend changes. The updating flag stays true while the code rewrites fields itself,
 * so edit callbacks ignore those writes, and an edit made during playback restarts it through
 * ModAudioManager.
 */
using System;
using System.Numerics;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class AudioReplaceEntry : MonoBehaviour
{
    public TextMeshProUGUI audioName;
    public TMP_InputField minPitch;
    public TMP_InputField maxPitch;
    public TMP_InputField pitchAdj;
    public TMP_InputField volume;
    public TMP_InputField loopOfs;
    public TMP_InputField loopBlend;
    public TMP_InputField adsrFilters;
    public TMP_InputField sceneFilters;
    public TMP_InputField brrVolume;
    public TMP_InputField pcFilters;
    public TMP_InputField spFilters;
    public TMP_InputField addSustain;
    public Toggle envToggle;
    public Toggle loopToggle;
    public ModAudioManager modAudioManager;
    public AudioReplaceOverlay modAudioOverlay;
    public GameObject playImage;
    public GameObject stopImage;
    
    /// <summary>
    /// Holds the sample name and the unblended int copy of the audio; UpdateLoopBlend reads only
    /// from this copy, so repeated blends never compound.
    /// </summary>
    private AudioReplaceDataSrc dataSrc;
    private ModData.AudioReplace data;
    private AudioSourceData audioSrcData;
    /// <summary>
    /// True while Init or UpdateText fill fields themselves; UpdateText and EnvToggleSet return at
    /// once while it is set.
    /// </summary>
    private bool updating;
    /// <summary>
    /// Tracks this row's own preview; the stop icon shows while it is true.
    /// </summary>
    private bool isPlaying;
    
    /// <summary>
    /// Fills every field from data without writing anything back. The label reads "[count] name",
    /// e.g. "[4096] kick" for a 4096-sample import, or "Empty" with no audio. The loop offset field
    /// is shown, and the loop toggle is on, only when loopPoint is 0 or more.
    /// </summary>
    public void Init(AudioReplaceDataSrc dataSrc, ModData.AudioReplace data, AudioSourceData srcData)
    {
        audioSrcData = srcData;
        updating = true;
        maxPitch.text = data.maxPitchDet.ToString();
        minPitch.text = data.minPitchDet.ToString();
        pitchAdj.text = data.pitchAdj.ToString();
        brrVolume.text = data.brrVol.ToString();
        addSustain.text = data.sustainAdd.ToString();
        if (data.audioData == null || data.audioData.Length == 0)
        {
            audioName.text = "Empty";
        }
        else 
        {
            audioName.text = "[" + data.audioData.Length + "] "+ dataSrc.audioName;
        }
        volume.text = data.volAdj.ToString();
        envToggle.isOn = !data.disableEnv;
        loopOfs.text = data.loopPoint.ToString();
        loopOfs.gameObject.SetActive(data.loopPoint > -1);

        loopToggle.isOn = data.loopPoint > -1;
        loopBlend.text = data.loopBlend.ToString();
        // data and dataSrc are stored before the filter fields are filled from them.
        this.data = data;
        this.dataSrc = dataSrc;
        UpdateFilters();

        updating = false;
        playImage.SetActive(true);
        stopImage.SetActive(false);
    }

    void OnDisable()
    {
        // Stops the wave preview whenever the row is hidden or destroyed, e.g. when the overlay
        // rebuilds its rows.
        modAudioManager.StopWaveAudio();
    }

    /// <summary>
    /// Parses every field back into data; int.Parse and float.Parse throw on empty or non-numeric
    /// text, leaving later fields unchanged and editing open.
    /// </summary>
    public void UpdateText()
    {
        if (updating)
        {
            return;
        }

        data.maxPitchDet = Int32.Parse(maxPitch.text);
        data.minPitchDet = Int32.Parse(minPitch.text);
        data.pitchAdj = Single.Parse(pitchAdj.text);
        data.volAdj = Single.Parse(volume.text);
        data.brrVol = Single.Parse(brrVolume.text);
        data.loopPoint = Int32.Parse(loopOfs.text);
        data.loopBlend = Int32.Parse(loopBlend.text);
        data.sustainAdd = Single.Parse(addSustain.text);
        // UpdateFilters rewrites fields below, so updating is raised to keep those writes from
        // re-entering this method.
        updating = true;
        if (isPlaying)
        {
            modAudioManager.StopWaveAudio();
            modAudioManager.PlayWaveAudio(data, audioSrcData);
        }

        // All four lists are replaced, so an empty field leaves its list empty rather than null.
        data.sceneFilters = new List<string>();
        data.adsrFilters = new List<int>();
        data.spcPCFilters = new List<int>();
        data.spcSPFilters = new List<int>();
        // Scene filters are plain words split on spaces, and runs of spaces yield no empty tokens,
        // e.g. "a  b " gives [a, b].
        if (!string.IsNullOrEmpty(sceneFilters.text))
        {
            string token = "";
            for (int i=0; i<sceneFilters.text.Length; ++i)
            {
                if (sceneFilters.text[i] == ' ')
                {
                    if (!string.IsNullOrEmpty(token))
                    {
                        data.sceneFilters.Add(token);
                        token = "";
                    }
                }
                else
                {
                    token += sceneFilters.text[i].ToString();
                }
            }
            if (!string.IsNullOrEmpty(token))
            {
                data.sceneFilters.Add(token);
            }
        }
        if (!string.IsNullOrEmpty(adsrFilters.text))
        {
            ParseHexFilters(data.adsrFilters, adsrFilters.text);
        }
        if (!string.IsNullOrEmpty(pcFilters.text))
        {
            ParseHexFilters(data.spcPCFilters, pcFilters.text);
        }
        if (!string.IsNullOrEmpty(spFilters.text))
        {
            ParseHexFilters(data.spcSPFilters, spFilters.text);
        }
        // Writes the parsed lists back in canonical form, so typing "a 1f" in the ADSR field shows
        // "0A 1F".
        UpdateFilters();
        // Runs after loopPoint and loopBlend were parsed above, so the blend uses the new values.
        UpdateLoopBlend();
        updating = false;
    }

    /// <summary>
    /// Appends one int per space-separated hex token. Input is upper-cased, and any character other
    /// than 0-9, A-F and space is dropped, so "0x1F" reads as 01F, which is 31. A token longer than
    /// eight hex digits makes Convert.ToInt32 throw.
    /// </summary>
    void ParseHexFilters(List<int> filters, string text)
    {
        string token = "";
        for (int i=0; i<text.Length; ++i)
        {
            char c = text.ToUpper()[i];
            if ((c >='A' && c <= 'F') || (c >='0' && c<='9'))
            {
                token += c.ToString();
            }
            // A second space in a row leaves nothing to add.
            if (c == ' ' && !string.IsNullOrEmpty(token))
            {
                filters.Add(Convert.ToInt32(token, 16));
                token = "";
            }
        }
        if (!string.IsNullOrEmpty(token))
        {
            filters.Add(Convert.ToInt32(token, 16));
        }
    }

    /// <summary>
    /// Rewrites the four filter fields from data, space-separated. ADSR values use two hex digits
    /// and PC and SP values four, so 10 shows as "0A" and "000A". A null list leaves its field
    /// empty, and nothing happens while data is still null.
    /// </summary>
    void UpdateFilters()
    {
        if (data == null)
        {
            return;
        }
        if (data.adsrFilters == null)
        {
            adsrFilters.text = "";
        }
        else
        {
            string adsrText = "";
            for (int i=0; i<data.adsrFilters.Count; ++i)
            {
                if (i > 0)
                {
                    adsrText += " ";
                }
                adsrText += data.adsrFilters[i].ToString("X2");
            }
            adsrFilters.text = adsrText;
        }
        if (data.sceneFilters == null)
        {
            sceneFilters.text = "";
        }
        else
        {
            string sceneText = "";
            for (int i=0; i<data.sceneFilters.Count; ++i)
            {
                if (i > 0)
                {
                    sceneText += " ";
                }
                sceneText += data.sceneFilters[i];
            }
            sceneFilters.text = sceneText;
        }
        if (data.spcPCFilters == null)
        {
            pcFilters.text = "";
        }
        else
        {
            string pcText = "";
            for (int i=0; i<data.spcPCFilters.Count; ++i)
            {
                if (i > 0)
                {
                    pcText += " ";
                }
                pcText += data.spcPCFilters[i].ToString("X4");
            }
            pcFilters.text = pcText;
        }
        if (data.spcSPFilters == null)
        {
            spFilters.text = "";
        }
        else
        {
            string spText = "";
            for (int i=0; i<data.spcSPFilters.Count; ++i)
            {
                if (i > 0)
                {
                    spText += " ";
                }
                spText += data.spcSPFilters[i].ToString("X4");
            }
            spFilters.text = spText;
        }
    }

    /// <summary>
    /// Toggles this row's preview; the overlay's playback of the original sample is stopped first.
    /// </summary>
    public void PlayAudio()
    {
        modAudioOverlay.StopAudio();
        if (isPlaying)
        {
            modAudioManager.StopWaveAudio();
        }
        else
        {
            modAudioManager.PlayWaveAudio(data, audioSrcData);
        }
        isPlaying = !isPlaying;
        playImage.SetActive(!isPlaying);
        stopImage.SetActive(isPlaying);
    }

    /// <summary>
    /// Only resets the flag and icons without calling ModAudioManager; the overlay calls it on
    /// every row when its own play button is used.
    /// </summary>
    public void StopWaveAudio()
    {
        isPlaying = false;
        playImage.SetActive(!isPlaying);
        stopImage.SetActive(isPlaying);
    }

    /// <summary>
    /// Steps pitchAdj by exactly 1 and restarts a running preview; the field is refreshed from
    /// data, not parsed.
    /// </summary>
    public void PitchUp()
    {
        data.pitchAdj ++;
        pitchAdj.text = data.pitchAdj.ToString();
        if (isPlaying)
        {
            modAudioManager.StopWaveAudio();
            modAudioManager.PlayWaveAudio(data, audioSrcData);
        }
    }

    /// <summary>
    /// Same as PitchUp with a step of -1.
    /// </summary>
    public void PitchDown()
    {
        data.pitchAdj --;
        pitchAdj.text = data.pitchAdj.ToString();
        if (isPlaying)
        {
            modAudioManager.StopWaveAudio();
            modAudioManager.PlayWaveAudio(data, audioSrcData);
        }
    }

    /// <summary>
    /// Opens the file picker limited to .wav; the chosen path arrives in OnAccept.
    /// </summary>
    public void ImportAudio()
    {
        MainMenuManager.Instance.GenericOpenOverlay(new string[]{".wav"}, OnAccept);
    }

    /// <summary>
    /// Recomputes data.audioData from the unblended copy in dataSrc. A blend of 0, or one longer
    /// than loopPoint or than the samples after it, just restores the copy. Otherwise the last
    /// loopBlend samples are crossfaded toward the samples just before the loop point.
    /// </summary>
    public void UpdateLoopBlend()
    {
        // Nothing to blend until both arrays exist, e.g. for an entry with no imported audio.
        if (data == null || dataSrc == null || data.audioData == null || dataSrc.audioData == null)
        {
            return;
        }
        data.loopBlend = Int32.Parse(loopBlend.text);
        if (data.loopBlend ==0)
        {
            // The copy runs over dataSrc.audioData.Length, so data.audioData must be at least that
            // long; OnAccept creates both with clip.samples entries.
            for (int i=0; i<dataSrc.audioData.Length; ++i)
            {
                data.audioData[i] = (short)dataSrc.audioData[i];
            }
        }
        else if (data.loopBlend <= data.loopPoint && data.loopBlend <= (data.audioData.Length - data.loopPoint))
        {
            Debug.Log("UPDATE BLEND:  " + data.loopBlend);
            // Samples blended by an earlier, longer blend are restored first.
            for (int i=0; i<dataSrc.audioData.Length; ++i)
            {
                data.audioData[i] = (short)dataSrc.audioData[i];
            }
            // With 100 samples, loopPoint 40 and loopBlend 10, output sample 90+i mixes source
            // 90+i toward source 30+i by i/10. Sample 90 keeps its value, and sample 95 is half of
            // 95 and half of 35. frac stops at 9/10, so the last sample is never fully replaced.
            for (int i=0; i<data.loopBlend; ++i)
            {
                float frac = ((float)i) / ((float)data.loopBlend);
                int val1 = dataSrc.audioData[i + data.loopPoint - data.loopBlend];
                int val2 = dataSrc.audioData[data.audioData.Length - data.loopBlend + i];
                data.audioData[data.audioData.Length - data.loopBlend + i] = (short)Mathf.Lerp(val2, val1, frac);
            }
        }
        else
        {
            for (int i=0; i<dataSrc.audioData.Length; ++i)
            {
                data.audioData[i] = (short)dataSrc.audioData[i];
            }
        }
    }

    /// <summary>
    /// Loads the picked WAV and keeps only the first channel. GetData fills interleaved frames, so
    /// for stereo i steps 0, 2, 4 and writes samples 0, 1, 2. Each float in -1..1 is scaled by
    /// 32767 and clamped to the 16-bit range. Loop and blend are reset to off to match the fresh
    /// unblended data.
    /// </summary>
    void OnAccept(string filename)
    {
        Debug.Log("Import: " + filename);
        AudioClip clip = WavUtility.ToAudioClip(filename);
        if (clip != null)
        {
            float[] samples = new float[clip.samples * clip.channels];
            clip.GetData(samples, 0);
            Debug.Log("GOT DATA: " + clip.samples + " " + clip.frequency + "Hz");
            data.audioData = new short[clip.samples];
            dataSrc.audioData = new int[clip.samples];
            for (int i=0; i<samples.Length; i += clip.channels)
            {
                int val = (int)Mathf.Clamp(samples[i] * 32767.0f, -32768, 32767);
                data.audioData[i/clip.channels] = (short)val;
                dataSrc.audioData[i/clip.channels] = val;
            }
            data.loopPoint = -1;
            data.sampleRate = clip.frequency;
            data.loopBlend = 0;
            dataSrc.audioName = System.IO.Path.GetFileNameWithoutExtension(filename);
            audioName.text = "[" + data.audioData.Length + "] "+ dataSrc.audioName;
            dataSrc.startOfs = 0;
            dataSrc.endOfs = samples.Length;
            dataSrc.loopOfs = -1;
            loopOfs.gameObject.SetActive(false);
            loopOfs.text = "-1";
            loopToggle.isOn = (data.loopPoint > -1);
            loopBlend.text = "0";
        }
    }

    /// <summary>
    /// Serves both toggles. The envelope toggle stores its inverse in disableEnv. Turning the loop
    /// toggle on with no loop sets loopPoint to 0, and turning it off sets -1. A loopPoint that
    /// already matches the toggle is left as is.
    /// </summary>
    public void EnvToggleSet()
    {
        if (updating)
        {
            return;
        }

        data.disableEnv = !envToggle.isOn;
        if (loopToggle.isOn && data.loopPoint == -1)
        {
            data.loopPoint = 0;
        }
        if (!loopToggle.isOn && data.loopPoint >=0)
        {
            data.loopPoint = -1;
        }
        loopOfs.text = data.loopPoint.ToString();
        loopOfs.gameObject.SetActive(data.loopPoint > -1);
        if (isPlaying)
        {
            modAudioManager.StopWaveAudio();
            modAudioManager.PlayWaveAudio(data, audioSrcData);
        }
    }
}
