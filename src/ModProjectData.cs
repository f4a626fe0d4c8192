using System;
public class ModProjectData
{
}
