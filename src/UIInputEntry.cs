using UnityEngine;
public class UIInputEntry : MonoBehaviour
{
}
