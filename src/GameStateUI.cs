using UnityEngine;
public class GameStateUI : MonoBehaviour
{
}
