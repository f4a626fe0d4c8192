using UnityEngine;
public class PPUTracer : MonoBehaviour
{
}
