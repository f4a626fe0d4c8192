using UnityEngine;
public class PreviewWidget : MonoBehaviour
{
}
