/*
 * Holds public mesh filter and renderer references, both null until assigned.
 */
using UnityEngine;


public class TileMeshData : MonoBehaviour
{
    public MeshFilter filter = null;
    public MeshRenderer meshren = null;
}
