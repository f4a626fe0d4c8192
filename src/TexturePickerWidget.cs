using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// One texture in the texture picker: hovering previews it, clicking picks it.
/// </summary>
public class TexturePickerWidget : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler
{
    public TexturePickerOverlay overlay;
    public RawImage image;
    public TextMeshProUGUI text;
    public GameObject selected;

    public void OnPointerClick(PointerEventData eventData)
    {
        overlay.PickTexture(image.texture);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        overlay.SetPreview(image.texture);
    }
}
