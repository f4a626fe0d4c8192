using UnityEngine;
using UnityEngine.UI;

public class ColorWidget : MonoBehaviour
{
    public ColorPickerWidget picker;
    public Image image;
    int col;
    /// <summary>
    /// Shows the 15-bit colour value as a swatch, keeping the raw value for removal.
    /// </summary>
    public void Init(int colorVal)
    {
        image.color = picker.materialEditor.mainMenuManager.uiInterface.GetColorFromPalette(colorVal);
        col = colorVal;
    }

    public int GetColorInt()
    {
        return col;
    }
    public void Clicked()
    {
        picker.ClickedColor(this);
    }

}
