using System;
using System.Collections.Generic;

/// <summary>
/// One captured game sample: its BRR blocks (and the looped part), the pitches, ADSR1, SPC PC and
/// SP values it was started with, and the source side of its replacements, by the same index as
/// ModData.AudioReplaceData.data.
/// </summary>
[Serializable]
public class AudioSourceData
{
    public string audioName;
    public byte[] brrData;
    public byte[] brrLoopData;
    public List<int> pitchesPlayed;
    public List<int> adsr1;
    public List<int> spcPCValues;
    public List<int> spcSPValues;
    public int lowestPitch;
    public int highestPitch;
    public int numPlayed;
    public bool muted;
    public List<AudioReplaceDataSrc> audioReplaceData = new List<AudioReplaceDataSrc>();
}
