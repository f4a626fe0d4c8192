using System;
public class AudioSourceData
{
}
