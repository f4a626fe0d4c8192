using UnityEngine;
using TMPro;
/// <summary>
/// HUD line for state messages.
/// </summary>
public class GameStateUI : MonoBehaviour
{
    public TextMeshProUGUI text;

    public void SetGameUIString(string message)
    {
        text.text = message;
    }
}
