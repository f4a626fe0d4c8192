using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Edits one mod material: its colour lists, one per colour picker, and its normal and texture
/// maps chosen in the texture picker.
/// </summary>
public class MaterialEditor : MonoBehaviour
{
    public MainMenuManager mainMenuManager;
    public ColorPickerWidget[] colorPickers;
    public TexturePickerOverlay texturePicker;

    ModData.MaterialData material;

    public void EditMaterial(ModData.MaterialData mat)
    {
        gameObject.SetActive(true);
        material = mat;
        ResetPickers();
        if (material.colorLists == null)
        {
            material.colorLists = new List<List<int>>();
        }
        for (int i = 0; i < colorPickers.Length; i++)
        {
            while (material.colorLists.Count < i + 1)
                material.colorLists.Add(new List<int>());
            colorPickers[i].Initialize(material.colorLists[i], new ColorPickerWidget.SetDirty(mainMenuManager.modUIManager.SetDirty));
        }
    }

    public void ResetPickers()
    {
        foreach (var picker in colorPickers)
        {
            picker.Reset();
        }
    }

    public void OpenTexturePicker(bool normalMap)
    {
        texturePicker.gameObject.SetActive(true);
        if (normalMap)
        {
            texturePicker.Initialize(new List<Texture>(mainMenuManager.uiInterface.normalMaps), texture =>
            {
                material.normalMapName = texture.name;
                TexturePicked();
            }, material.normalMapName);
        }
        else
        {
            texturePicker.Initialize(new List<Texture>(mainMenuManager.uiInterface.textureMaps), texture =>
            {
                material.textureMapName = texture.name;
                TexturePicked();
            }, material.textureMapName);
        }
    }

    // The texture picker closes with the editor.
    void OnDisable()
    {
        texturePicker.gameObject.SetActive(false);
    }

    void TexturePicked()
    {
        texturePicker.gameObject.SetActive(false);
        mainMenuManager.modUIManager.SetDirty();
        // Tile materials are cached, so the new map shows only after the mod data is reapplied.
        mainMenuManager.uiInterface.RefreshModData();
    }
}
