using System;
using System.Collections.Generic;
using Unity.Mathematics;

/// <summary>
/// What the mod tools record while a game runs: the samples captured from the sound chip, keyed by
/// their hash, and the tiles taken for editing, keyed by their CRC.
/// </summary>
[Serializable]
public class ModProjectData
{
    [Serializable]
    public class TileEditSource
    {
        public uint crcValue;
        public PixelData[] pixelData;
    }

    public Dictionary<uint2, AudioSourceData> audioSources;
    public Dictionary<uint, TileEditSource> tileEditSourceData = new Dictionary<uint, TileEditSource>();
}
