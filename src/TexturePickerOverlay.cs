/*
 * Lets the user pick one of a given list of textures. Initialize replaces any earlier widgets with
 * one per texture, marks the one whose name equals selectedName and stores the callback that
 * PickTexture reports the choice to. The preview stays black until SetPreview shows a texture with
 * a white tint, and the overlay registers with the main menu while enabled.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
public class TexturePickerOverlay : MonoBehaviour
{
    public delegate void PickedTexture(Texture texture);
    private List<TexturePickerWidget> widgets = new List<TexturePickerWidget>();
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
    public void Initialize(List<Texture> textures, PickedTexture callback, string selectedName)
    {
        previewTexture.color = Color.black;
        pickedCallback = callback;
        foreach (TexturePickerWidget widg in widgets)
        {
            Destroy(widg.gameObject);
        }
        widgets = new List<TexturePickerWidget>();
        foreach(Texture texture in textures)
        {
            var wid = Instantiate(widget, widget.transform.parent);
            wid.gameObject.SetActive(true);
            wid.image.texture = texture;
            wid.text.text = texture.name;
            wid.selected.SetActive(texture.name == selectedName);
            widgets.Add(wid);
        }
    }
    public void PickTexture(Texture texture)
    {
        // Initialize must run first so that pickedCallback is set.
        pickedCallback.Invoke(texture);
    }
    public void SetPreview(Texture texture)
    {
        previewTexture.texture = texture;
        previewTexture.color = Color.white;
    }
}
