/*
 * Plain value record pairing a timing position (frame, line, dot) with an address, a byte and a
 * write flag.
 */
using UnityEngine;

public struct PPUEvent
{
    public int frame;
    public int line;
    public int dot;
    public ushort address;
    public byte value;
    public bool isWrite;
}
