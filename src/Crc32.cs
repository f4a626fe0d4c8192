using System;
public class Crc32
{
}
