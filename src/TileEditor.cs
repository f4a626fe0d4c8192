using UnityEngine;
public class TileEditor : MonoBehaviour
{
}
