using UnityEngine;

// MemoryMap is a class which maps addresses from 24-bit addr/data addresses to ram/rom/etc in the 65816
public class MemoryMap : MonoBehaviour {
    /// <summary>
    /// Called before any read or write; subclasses build their address tables here.
    /// </summary>
    public virtual void Initialize()
    {
    }

    /// <summary>
    /// Base version: every address reads 0.
    /// </summary>
    public virtual byte ReadMem(uint addr)
    {
        return 0;
    }

    /// <summary>
    /// Base version: every write is discarded.
    /// </summary>
    public virtual void WriteMem(uint addr, byte val)
    {
    }

    // Like ReadMem, but uses a bank, and the lower 2 bytes of the address are 16bits and can't overflow into the bank value
    public virtual byte ReadMemAddrWrap(uint bank, uint addr)
    {
        return 0;
    }

    /// <summary>
    /// Same wrap rule as ReadMemAddrWrap: the low 16 bits cannot carry into the bank.
    /// </summary>
    public virtual void WriteMemAddrWrap(uint bank, uint addr, byte val)
    {
    }
}
