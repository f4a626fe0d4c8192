/*
 * Shows one binding slot of one game input for a controller tab, and on click passes that binding
 * to the input overlay for rebinding. Init and UpdateEntry must both run before OnClick.
 */
using TMPro;
using UnityEngine;

public class UIInputEntry : MonoBehaviour
{
    public ZInputSystem.GameInput gameInput;
    public int slot;
    public TextMeshProUGUI text;
    InputOverlay _overlay;
    ZInputSystem.Input _input;

    public void Init(InputOverlay overlay)
    {
        _overlay = overlay;
    }

    public void UpdateEntry(int controllerNo)
    {
        var data = MainMenuManager.Instance.mainMenuSettings.inputData;
        if (!data.ContainsKey((gameInput, controllerNo)))
        {
            // Adds a config with two unbound slots, so a valid slot is 0 or 1.
            data.Add((gameInput, controllerNo), new ZInputSystem.InputConfig());
        }
        _input = data[(gameInput, controllerNo)].inputs[slot];

        switch (_input.ctrlType)
        {
            case ZInputSystem.ControllerType.Keyboard:
                text.text = _input.key.ToString();
                break;
            case ZInputSystem.ControllerType.Gamepad:
                text.text = "Pad " + _input.controllerNo.ToString() + " " + _input.button.ToString();
                break;
            default:
                text.text = "-";
                break;
        }
    }

    public void OnClick()
    {
        // _input is the stored Input object, so rebinding through the overlay edits the saved
        // settings in place.
        _overlay.SetPressAny(gameInput.ToString(), _input);
    }
}
