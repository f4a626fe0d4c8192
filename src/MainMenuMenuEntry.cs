using UnityEngine;
public class MainMenuMenuEntry : MonoBehaviour
{
}
