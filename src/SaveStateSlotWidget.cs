using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
/// <summary>
/// One cell of the save-slot or favourites grid; a left click chooses the slot or asks to load
/// the favourite named by the label.
/// </summary>
public class SaveStateSlotWidget : MonoBehaviour, IPointerDownHandler
{
    public TextMeshProUGUI text;
    public RawImage image;
    public GameObject selected;
    public GridScrollViewControlEntry scrollEntry;
    public SaveStateSelectOverlay overlay;
    private int _index;
    private bool _locked;

    public void Init(int index, string label, Texture2D screenshot, bool isSelected, bool locked)
    {
        _index = index;
        _locked = locked;
        text.text = label;
        image.texture = screenshot;
        selected.SetActive(isSelected);
        scrollEntry.Init(index);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            if (_locked)
            {
                overlay.OnClickedLocked(text.text);
            }
            else
            {
                overlay.OnClicked(_index);
            }
        }
    }
}
