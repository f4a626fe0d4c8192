using UnityEngine;

/// <summary>
/// Entry point of the mod tools: the tools the Edit menu opens, the scene being edited, the mod's
/// changed flag and the tile preview's layer.
/// </summary>
public class ModUIManager : MonoBehaviour
{
    public MainMenuManager mainMenuManager;
    public TilePreviewCamera tilePreviewCamera;
    public ModAudioManager modAudioManager;
    public MaterialEditor materialEditor;
    public GameObject zPositionOverlay, sceneConfig, tileEditor, tilePreview;
    public bool dirty { get; set; }

    public void LoadNewGame()
    {
        dirty = false;
    }

    /// <summary>
    /// The mod the tools edit is the one in use for the loaded game, or, when the game has none, a
    /// new empty one that is set.
    /// </summary>
    public void SetEditModData(ModData inUse)
    {
        if (mainMenuManager.modData == null)
            mainMenuManager.modData = inUse;
        if (mainMenuManager.modData == null)
        {
            mainMenuManager.modData = new ModData();
            mainMenuManager.uiInterface.SetModData(mainMenuManager.modData);
        }
    }

    public ModData.SceneData GetEditScene()
    {
        SetEditModData(mainMenuManager.uiInterface.GetModData());
        // With no detected scene the global scene is edited, as its scene info is the one in use.
        ModData.SceneData sc = mainMenuManager.uiInterface.GetCurSceneData();
        if (sc == null)
            sc = mainMenuManager.uiInterface.GetGlobalMaterialSceneData();
        return sc;
    }

    public void SetDirty()
    {
        dirty = true;
    }

    // While sprite accumulation is on, each frame's sprites are added to it. Escape leaves the
    // tile preview.
    void Update()
    {
        mainMenuManager.uiInterface.LogSpriteAccIfOn();
        if (tilePreview.activeSelf && ZInputSystem.Instance.EscapePressed())
            CloseTilePreview();
    }

    /// <summary>
    /// Shows the first layer's tiles through the preview camera, with the preview's controls.
    /// </summary>
    public void OpenTilePreview()
    {
        tilePreview.SetActive(true);
        mainMenuManager.overlays.Add(tilePreview);
        mainMenuManager.SwitchToPreviewCamera();
        ShowLayer(0);
    }

    public void CloseTilePreview()
    {
        tilePreview.SetActive(false);
        mainMenuManager.overlays.Remove(tilePreview);
        mainMenuManager.SwitchToGameCamera();
    }

    public void ShowLayer(int layerNo)
    {
        tilePreviewCamera.SetupTiles(layerNo);
    }
}
