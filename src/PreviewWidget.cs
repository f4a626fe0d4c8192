using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The preview of the main screen render texture; while a colour picker is active, a click picks
/// the palette colour under the pointer.
/// </summary>
public class PreviewWidget : MonoBehaviour, IPointerClickHandler
{
    public delegate void CurPicker(int col, int index);

    public CurPicker curPicker;

    public void OnPointerClick(PointerEventData eventData)
    {
        if (curPicker == null)
            return;

        RectTransform rectTransform = GetComponent<RectTransform>();
        RenderTexture ren = MainMenuManager.Instance.GetMainScreenRenderTexture();
        Vector2 localPoint;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, eventData.position, eventData.pressEventCamera, out localPoint);
        Rect rect = rectTransform.rect;
        int x = (int)((localPoint.x - rect.x) / rect.width * ren.width);
        int y = (int)((localPoint.y - rect.y) / rect.height * ren.height);

        Texture2D pixel = new Texture2D(1, 1);
        RenderTexture oldRen = RenderTexture.active;
        RenderTexture.active = ren;
        pixel.ReadPixels(new Rect(x, y, 1, 1), 0, 0);
        RenderTexture.active = oldRen;
        Color c = pixel.GetPixels()[0];

        // The render only approximates the 15-bit colours, so the nearest palette entry is taken.
        EmuUIInterface uiInterface = MainMenuManager.Instance.uiInterface;
        int[] palettes = uiInterface.GetColorPalettes();
        int index = 0;
        float best = float.MaxValue;
        for (int i = 0; i < palettes.Length; i++)
        {
            Color p = uiInterface.GetColorFromPalette(palettes[i]);
            float dist = (p.r - c.r) * (p.r - c.r) + (p.g - c.g) * (p.g - c.g) + (p.b - c.b) * (p.b - c.b);
            if (dist < best)
            {
                best = dist;
                index = i;
            }
        }
        curPicker.Invoke(palettes[index] & 0x7FFF, index);
    }
}
