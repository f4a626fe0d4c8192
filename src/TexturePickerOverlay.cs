using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
/// <summary>
/// Grid of textures; the chosen one is passed to the callback given to Initialize.
/// </summary>
public class TexturePickerOverlay : MonoBehaviour
{
    public delegate void PickedTexture(Texture spr);
    private List<TexturePickerWidget> textures = new List<TexturePickerWidget>();
    public TexturePickerWidget widget;
    public RawImage previewTexture;
	void OnEnable()
	{
        MainMenuManager.Instance.overlays.Add(gameObject);
	}
	void OnDisable()
	{
        MainMenuManager.Instance.overlays.Remove(gameObject);
	}
    private PickedTexture pickedCallback;
    /// <summary>
    /// Existing widgets are destroyed first so repeated calls do not stack entries; only entries
    /// whose name matches selectedName are marked.
    /// </summary>
    public void Initialize(List<Texture> text, PickedTexture callback, string selectedName)
    {
        // Black hides the preview until SetPreview sets a texture and makes it white.
        previewTexture.color = Color.black;
        pickedCallback = callback;
        foreach (TexturePickerWidget widg in textures)
        {
            Destroy(widg.gameObject);
        }
        textures = new List<TexturePickerWidget>();
        foreach(Texture spr in text)
        {
            var wid = Instantiate(widget, widget.transform.parent);
            wid.gameObject.SetActive(true);
            wid.image.texture = spr;
            wid.text.text = spr.name;
            wid.selected.SetActive(spr.name == selectedName);
            textures.Add(wid);
        }
    }
    /// <summary>
    /// Initialize must run before this, since pickedCallback is only set there.
    /// </summary>
    public void PickTexture(Texture spr)
    {
        pickedCallback.Invoke(spr);
    }
    public void SetPreview(Texture spr)
    {
        previewTexture.texture = spr;
        previewTexture.color = Color.white;
    }
}
