using UnityEngine;
public class MainMenuEntry : MonoBehaviour
{
}
