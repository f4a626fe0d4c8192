using System;
[Serializable]
public class ModLoadData
{
    [Serializable] public class ModInfo { }
}
