using UnityEngine;

/// <summary>
/// Enhancement mode of the edited scene; the mode widgets show which one is set.
/// </summary>
public class SceneConfig : MonoBehaviour
{
    public ModUIManager modManager;
    public EnhancementModeWidget[] modeWidgets;

    void OnEnable()
    {
        ModData.SceneData sc = modManager.GetEditScene();
        if (sc != null)
        {
            foreach (var widget in modeWidgets)
            {
                widget.SetUI(sc.sceneInfo.enhancementMode);
            }
        }
    }

    public void SetEnhancementMode(ModData.EnhancementMode mode)
    {
        modManager.GetEditScene().sceneInfo.enhancementMode = mode;
        modManager.SetDirty();
        foreach (var widget in modeWidgets)
        {
            widget.SetUI(mode);
        }
    }
}
