/*
 * Binds one volume slider to the main menu settings, which store volumes inverted. The slider
 * shows 1 minus the stored value, e.g. 0.25 stored shows 0.75, and writes 1 minus its value back
 * before asking the menu to update volumes.
 */
using UnityEngine;
using UnityEngine.UI;
public class OptionsSlider : MonoBehaviour
{
    public enum OptionType
    {
        VolumeGame,
        VolumeUI,
    }
    public OptionType optionType;
    public Slider slider;
	void Start()
	{
        // With mobileOnly set, the slider hides itself and never reads or writes the settings.
        if (mobileOnly)
        {
            gameObject.SetActive(false);
            return;
        }
        switch (optionType)
        {
            case OptionType.VolumeGame:
                slider.value = 1f - MainMenuManager.Instance.mainMenuSettings.gameVolumeInv;
                break;
            case OptionType.VolumeUI:
                slider.value = 1f - MainMenuManager.Instance.mainMenuSettings.uiVolumeInv;
                break;
            default:
                break;
        }
        // The listener is added only after the initial value is set, so loading the stored volume
        // does not write it straight back.
        slider.onValueChanged.AddListener(ValueChanged);
	}
    public bool mobileOnly;
    void ValueChanged(float val)
    {
        switch (optionType)
        {
            case OptionType.VolumeGame:
                MainMenuManager.Instance.mainMenuSettings.gameVolumeInv = 1f - slider.value;
                MainMenuManager.Instance.UpdateVolumes();
                break;
            case OptionType.VolumeUI:
                MainMenuManager.Instance.mainMenuSettings.uiVolumeInv = 1f - slider.value;
                MainMenuManager.Instance.UpdateVolumes();
                break;
            default:
                break;
        }
    }
}
