using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// One texture in the texture picker: hovering previews it, pressing picks it.
/// </summary>
public class TexturePickerWidget : MonoBehaviour, IPointerDownHandler, IPointerEnterHandler
{
    public TexturePickerOverlay overlay;
    public RawImage image;
    public TextMeshProUGUI text;
    public GameObject selected;

    public void OnPointerDown(PointerEventData eventData)
    {
        overlay.PickTexture(image.texture);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        overlay.SetPreview(image.texture);
    }
}
