using UnityEngine;

/// <summary>
/// Entry point of the mod tools: the scene being edited, the mod's changed flag and the tile
/// preview's layer.
/// </summary>
public class ModUIManager : MonoBehaviour
{
    public MainMenuManager mainMenuManager;
    public TilePreviewCamera tilePreviewCamera;
    public bool dirty { get; set; }

    public void LoadNewGame()
    {
        dirty = false;
    }

    public ModData.SceneData GetEditScene()
    {
        if (mainMenuManager.modData == null)
            return null;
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

    // While sprite accumulation is on, each frame's sprites are added to it.
    void Update()
    {
        mainMenuManager.uiInterface.LogSpriteAccIfOn();
    }

    public void ShowLayer(int layerNo)
    {
        tilePreviewCamera.SetupTiles(layerNo);
    }
}
