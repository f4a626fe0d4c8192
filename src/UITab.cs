using UnityEngine;
public class UITab : MonoBehaviour
{
}
