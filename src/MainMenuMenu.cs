using UnityEngine;
public class MainMenuMenu : MonoBehaviour
{
}
