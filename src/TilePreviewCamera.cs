/*
 * Rebuilds the preview tiles for one layer from tile data supplied by the UI interface. Each tile
 * gets its own material and 8x8 point-filtered texture. The layer is remembered, so RefreshTiles
 * or re-enabling can rebuild it. RefreshTiles keeps the camera where it is, while enabling moves
 * it back to the origin.
 */
using System.Collections.Generic;
using UnityEngine;

public class TilePreviewCamera : MonoBehaviour
{
    public Camera cam;
    public GameObject tileBase;
    public PreviewCameraTile tile;
    public MainMenuManager mainMenuManager;
    public Material mat;
    public List<PreviewCameraTile> tiles { get; set; } = new List<PreviewCameraTile>();
    public List<EmuUIInterface.TileData> emuTiles { get; set; } = new List<EmuUIInterface.TileData>();

    int curLayerNo = -1;

    int curLineMode = 1;

    public void SetupTiles(int layerNo, bool resetPosition = true)
    {
        // A negative layer, including the initial -1, skips the rebuild but is still stored, so
        // later refreshes also do nothing.
        if (layerNo >= 0) { 

          if(resetPosition) //If we're just refreshing the tiles, we don't need to reset the camera position
                cam.transform.position = new Vector3(0, 0, -10);

            // Old tile objects, their materials and textures are replaced wholesale.
            foreach (var oldTile in tiles)
            {
                // Each tile owns the material and texture made for it below, so both are destroyed
                // along with its object.
                Destroy(oldTile.ren.sharedMaterial.mainTexture);
                Destroy(oldTile.ren.sharedMaterial);
                Destroy(oldTile.gameObject);
            }
            tiles = new List<PreviewCameraTile>();
            Vector3 pos = cam.transform.position;
            // The camera's x and y, with z flattened to 0, are the position handed to GetTiles.
            pos.z = 0;


            // Mode 0 gives 10, mode 2 gives 220, and mode 1 or any other value gives 128.
            int res = 128;
            if (curLineMode == 0)
                res = 10;
            else if (curLineMode == 2)
                res = 220; //CRT res


            emuTiles = mainMenuManager.uiInterface.GetTiles(layerNo, pos, res);
            foreach (var item in emuTiles)
            {
                PreviewCameraTile newTile = Instantiate(tile, tileBase.transform
                    );
                Material newmat = new Material(mat);
                Texture2D newtex = new Texture2D(8, 8);
                newtex.filterMode = FilterMode.Point;
                newtex.wrapMode = TextureWrapMode.Clamp;
                newtex.SetPixels(item.tiles);
                newtex.Apply();
                newmat.mainTexture = newtex;
                newTile.ren.material = newmat;
                newTile.gameObject.SetActive(true);
                newTile.transform.position = item.centerPos;
                newTile.transform.localScale = item.scale * 1.001f;
                newTile.tileData = item;
                tiles.Add(newTile);
            }
        }

        curLayerNo = layerNo;
    }

    public void RefreshTiles()
    {
        SetupTiles(curLayerNo, false);
    }

    public void SetupCaptureScanline(int mode)
    {
        curLineMode = mode;
    }

    private void OnEnable()
    {
        SetupTiles(curLayerNo);
    }
}
