using System;
using System.Collections.Generic;

/// <summary>
/// The mods that ship with the player: each is found by the CRC-32 of a ROM's header title and
/// loaded from Resources by its resource name.
/// </summary>
[Serializable]
public class ModLoadData
{
    [Serializable]
    public class ModInfo
    {
        public List<uint> titleCRC;
        public string resourceName;
    }

    public List<ModInfo> modInfo = new List<ModInfo>();
    public List<ModInfo> audioModInfo = new List<ModInfo>();
}
