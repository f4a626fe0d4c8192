/*
 * One row of the cheat list showing a cheat's description with favorite and enabled icons. The
 * toggles flip flags on the shared CheatCode and redraw the icons, and a new favorite is refused
 * once the owning CheatOverlay reports the limit reached.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class CheatEntry : MonoBehaviour
{
    public EmuUIInterface.CheatCode cheatCode {get; set;}
    public TextMeshProUGUI description;
    public Image favoriteImage;
    public Image enabledImage;
    public Sprite favoriteOn, favoriteOff, enableOn, enableOff;
    private CheatOverlay cheatOverlay;

    public void Init(string descrip, EmuUIInterface.CheatCode cheatCode, CheatOverlay overlay)
    {
        description.text = descrip;
        this.cheatCode = cheatCode;
        this.cheatOverlay = overlay;
        UpdateIcons();
    }

    public void ToggleFavorite()
    {
        if (!cheatCode.favorite && !cheatOverlay.CanAddMoreFavorites())
        {
            return;
        }
        cheatCode.favorite = !cheatCode.favorite;
        UpdateIcons();
    }

    public void ToggleOn()
    {
        cheatCode.enabled = !cheatCode.enabled;
        UpdateIcons();
    }

    public void UpdateIcons()
    {
        favoriteImage.sprite = cheatCode.favorite ? favoriteOn : favoriteOff;
        enabledImage.sprite = cheatCode.enabled ? enableOn : enableOff;
    }
}
