/*
 * Fills the enhancement overlay on Awake: it sets the how-to-play hint and clones the hidden text
 * template once per name in version.SupportedEnhancedGames.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class EnhancementOverlay : MonoBehaviour
{
    public VersionNo version;
    public TextMeshProUGUI text;
    public TextMeshProUGUI howToPlay;

    void Awake()
    {
        howToPlay.text = "Select Game->Load and locate the ROM that you wish to play.";
        this.text.gameObject.SetActive(false);
        foreach (var gameName in version.SupportedEnhancedGames)
        {
            var gameText = Instantiate<TextMeshProUGUI>(text, text.transform.parent);
            gameText.text = gameName;
            gameText.gameObject.SetActive(true);
        }
    }
}
