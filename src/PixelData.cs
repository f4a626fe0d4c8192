using System;
public class PixelData
{
}
