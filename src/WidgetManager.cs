using UnityEngine;
public class WidgetManager : MonoBehaviour
{
}
