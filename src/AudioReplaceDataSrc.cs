using System;
public class AudioReplaceDataSrc
{
}
