/*
 * Forwards a colour button's click to the tile editor and shows or hides that button's selection
 * marker on request.
 */
using UnityEngine;
using UnityEngine.UI;

public class EditorColorWidget : MonoBehaviour
{
    public TileEditor tileEditor;
    public GameObject selected;
    public GameObject disabled;
    public Image colorImage;


    public void SetSelected(bool selected)
    {
        this.selected.SetActive(selected);
    }


    public void ButtonClicked()
    {
        tileEditor.ColorButtonClicked(this);
    }
}
