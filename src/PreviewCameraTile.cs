/*
 * Holds one tile's data together with two assigned renderers.
 */
using UnityEngine;
public class PreviewCameraTile : MonoBehaviour
{
    public EmuUIInterface.TileData tileData { get; set; }
    public Renderer ren;
    public Renderer ren2;
}
