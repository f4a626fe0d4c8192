using UnityEngine;

/// <summary>
/// Tile editor's colour swatches: the clicked one is the selected colour.
/// </summary>
public class TileEditor : MonoBehaviour
{
    public EditorColorWidget[] colorWidgets;

    public void ColorButtonClicked(EditorColorWidget widget)
    {
        foreach (var colorWidget in colorWidgets)
        {
            colorWidget.SetSelected(colorWidget == widget);
        }
    }
}
