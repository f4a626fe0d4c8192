using UnityEngine;
public class MaterialEditor : MonoBehaviour
{
}
