using System;
[Serializable]
public class ModData
{
    [Serializable] public class SceneData { }
    [Serializable] public class SceneInfo { }
    [Serializable] public class MaterialData { }
    [Serializable] public class AudioReplaceData { }
    [Serializable] public class AudioReplace { }
    public enum EnhancementMode { }
}
