using System;

/// <summary>
/// One pixel of an edited tile: its colour and its colour value.
/// </summary>
[Serializable]
public class PixelData
{
    public float r;
    public float g;
    public float b;
    public float a;
    public int colVal;
}
