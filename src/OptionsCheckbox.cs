/*
 * Binds a UI Toggle to one field of the menu settings, chosen by optionType. Start copies the
 * stored value into the toggle and only then subscribes ValueChanged, so that first assignment is
 * not written back. After that, each change is stored, and some options also refresh the GUI
 * effects or the HUD widgets.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class OptionsCheckbox : MonoBehaviour {
    /// <summary>
    /// Each value maps to one settings field in both Start and ValueChanged. A new option needs a
    /// case in each, or its toggle neither loads nor saves.
    /// </summary>
    public enum OptionType {
        SwapAcceptCancel,
        DisableSnow,
        HistoryWidget,
        RewWidget,
        EnhanceWidget,

        AutoLoadState,
        RightAnalogSpeed,

        SNESRumble,
        HideHUD,
        Aspect87,
    }
    public OptionType optionType;
    public Toggle toggle;

    /// <summary>
    /// When set, the checkbox deactivates itself in Start before reading any setting or
    /// subscribing.
    /// </summary>
    public bool mobileOnly;

    private void Start() {
        if (mobileOnly) {
            this.gameObject.SetActive(false);
            return;
        }

        switch (optionType) {
            case OptionType.SwapAcceptCancel:
                toggle.isOn = MainMenuManager.Instance.mainMenuSettings.swapAcceptCancel;
                break;

            case OptionType.AutoLoadState:
                toggle.isOn = MainMenuManager.Instance.mainMenuSettings.autoLoadLastSaveState;
                break;

            case OptionType.DisableSnow:
                // Any non-zero guiEffect shows the box as checked, while checking it stores -1 and
                // unchecking it stores 0.
                toggle.isOn = MainMenuManager.Instance.mainMenuSettings.guiEffect != 0;
                break;
            case OptionType.HistoryWidget:
                // The widget options are stored as disabled flags, so the toggle shows the inverse
                // and ValueChanged writes the inverse back.
                toggle.isOn = !MainMenuManager.Instance.mainMenuSettings.historyWidgetDisabled;
                break;
            case OptionType.RewWidget:
                toggle.isOn = !MainMenuManager.Instance.mainMenuSettings.rewindWidgetDisabled;
                break;
            case OptionType.EnhanceWidget:
                toggle.isOn = !MainMenuManager.Instance.mainMenuSettings.enhanceWidgetDisabled;
                break;

            case OptionType.RightAnalogSpeed:
                toggle.isOn = MainMenuManager.Instance.mainMenuSettings.rightStickGameSpeed;
                break;

            case OptionType.SNESRumble:
                toggle.isOn = MainMenuManager.Instance.mainMenuSettings.snesRumble;
                break;
            case OptionType.HideHUD:
                toggle.isOn = MainMenuManager.Instance.mainMenuSettings.mobileHideHUD;
                break;
            case OptionType.Aspect87:
                toggle.isOn = MainMenuManager.Instance.mainMenuSettings.use87aspect;
                break;
        }

        toggle.onValueChanged.AddListener(ValueChanged);
    }

    /// <summary>
    /// Writes the new state into the settings at once. The snow option also calls UpdateGUIEffects,
    /// and the three widget options call widgetManager.UpdateHUD.
    /// </summary>
    void ValueChanged(bool isOn) {
        switch (optionType) {
            case OptionType.SwapAcceptCancel:
                MainMenuManager.Instance.mainMenuSettings.swapAcceptCancel = isOn;
                break;
            case OptionType.AutoLoadState:
                MainMenuManager.Instance.mainMenuSettings.autoLoadLastSaveState = isOn;
                break;
            case OptionType.DisableSnow:
                MainMenuManager.Instance.mainMenuSettings.guiEffect = isOn ? -1 : 0;
                MainMenuManager.Instance.UpdateGUIEffects();
                break;
            case OptionType.HistoryWidget:
                MainMenuManager.Instance.mainMenuSettings.historyWidgetDisabled = !isOn;
                MainMenuManager.Instance.widgetManager.UpdateHUD();
                break;
            case OptionType.RewWidget:
                MainMenuManager.Instance.mainMenuSettings.rewindWidgetDisabled = !isOn;
                MainMenuManager.Instance.widgetManager.UpdateHUD();
                break;
            case OptionType.EnhanceWidget:
                MainMenuManager.Instance.mainMenuSettings.enhanceWidgetDisabled = !isOn;
                MainMenuManager.Instance.widgetManager.UpdateHUD();
                break;
            case OptionType.RightAnalogSpeed:
                MainMenuManager.Instance.mainMenuSettings.rightStickGameSpeed = isOn;
                break;
            case OptionType.SNESRumble:
                MainMenuManager.Instance.mainMenuSettings.snesRumble = isOn;
                break;
            case OptionType.HideHUD:
                MainMenuManager.Instance.mainMenuSettings.mobileHideHUD = isOn;
                break;
            case OptionType.Aspect87:
                MainMenuManager.Instance.mainMenuSettings.use87aspect = isOn;
                break;
        }
    }

    // Update is called once per frame
    void Update() {
        
    }
}
