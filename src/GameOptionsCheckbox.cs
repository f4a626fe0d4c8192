using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One checkbox of the game options dialog, bound to one of the loaded game's switches, as
/// OptionsCheckbox binds the menu settings. The switches store "disabled", so the checkbox shows and
/// writes the inverse; it reads the loaded game's switch each time the dialog opens.
/// </summary>
public class GameOptionsCheckbox : MonoBehaviour {
    public enum OptionType {
        EnhanceHires,
        EnhanceTextures,
        Enhance3D,
        EnhanceAudio,
        EnhanceOC,
        EnhanceWide,
        EnhanceBorder,
    }
    public OptionType optionType;
    public Toggle toggle;

    private void OnEnable() {
        toggle.isOn = !Switch(MainMenuManager.Instance.GetGameSettings());
    }

    // The listener is added after the first value is set, as in OptionsCheckbox.
    private void Start() {
        toggle.onValueChanged.AddListener(ValueChanged);
    }

    void ValueChanged(bool isOn) {
        Switch(MainMenuManager.Instance.GetGameSettings()) = !isOn;
    }

    ref bool Switch(MainMenuManager.GameSpecificSettings settings) {
        switch (optionType) {
            case OptionType.EnhanceHires:
                return ref settings.disEnhanceHires;
            case OptionType.EnhanceTextures:
                return ref settings.disEnhanceTextures;
            case OptionType.Enhance3D:
                return ref settings.disEnhance3D;
            case OptionType.EnhanceAudio:
                return ref settings.disEnhanceAudio;
            case OptionType.EnhanceOC:
                return ref settings.disEnhanceOC;
            case OptionType.EnhanceWide:
                return ref settings.disEnhanceWide;
            default:
                return ref settings.disEnhanceBorder;
        }
    }
}
