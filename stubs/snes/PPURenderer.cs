using UnityEngine;
public class PPURenderer : MonoBehaviour
{
}
