using UnityEngine;
public class RomLoader : MonoBehaviour
{
    public class RomInfo { }
    public enum MemoryMapMode { LoROM, HiROM, ExHiROM }
    public enum COProcessorType { NONE, DSP }
    public enum ROMType { }
}
