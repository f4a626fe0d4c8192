using System;

/// <summary>
/// The imported WAV behind one replacement: its name and its unblended samples, from which the
/// loop blend is rebuilt.
/// </summary>
[Serializable]
public class AudioReplaceDataSrc
{
    public string audioName;
    public int[] audioData;
    public int startOfs;
    public int endOfs;
    public int loopOfs;
}
