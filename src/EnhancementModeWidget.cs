using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the set border only when this widget's mode equals the current one.
/// </summary>
public class EnhancementModeWidget : MonoBehaviour
{
    public SceneConfig sceneConfig;
    public ModData.EnhancementMode mode;
    public Image border;
    public Sprite set;
    public Sprite noset;

    public void SetUI(ModData.EnhancementMode curmode)
    {
        if(mode == curmode)
        {
            border.sprite = set;
        }
        else
        {
            border.sprite = noset;
        }
    }

    public void Clicked()
    {
        // The scene config stores the mode and calls SetUI on every mode widget to update borders.
        sceneConfig.SetEnhancementMode(mode);
    }
}
