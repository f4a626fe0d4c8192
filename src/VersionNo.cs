using System;
public class VersionNo
{
}
