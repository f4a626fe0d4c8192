using UnityEngine;
public class TexturePickerWidget : MonoBehaviour
{
}
