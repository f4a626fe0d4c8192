/*
 * Keeps input bindings in a dictionary keyed by (game input, tab number). Tab 0 holds global
 * hotkeys, tabs 1 and up hold per-controller buttons, and each key has two binding slots. Static
 * helpers build the default dictionary. Runtime queries read the live dictionary in
 * MainMenuManager's settings and poll only keyboard keys through UnityEngine.Input. While the
 * input-box flag is set, every key query returns false.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ZInputSystem : MonoBehaviour
{
    public enum GameInput
    {
        /// <summary>
        /// The defaults bind Run through FastForward on tab 0 and Up through Select on each
        /// controller tab.
        /// </summary>
        Run, SaveState, StateSelect, LoadState, DisableBG0, DisableBG1, DisableBG2, DisableBG3, DisableObj, Rewind, FastForward,
        Up, Down, Left, Right, A, B, X, Y, L, R, Start, Select
    }
    public enum ControllerType { None, Keyboard, Gamepad }
    public enum GamepadButton { None, DpadUp, DpadDown, DpadLeft, DpadRight, South, East, West, North, LeftShoulder, RightShoulder, Start, Select }

    [Serializable]
    public class Input
    {
        /// <summary>
        /// 0 for keyboard bindings; the gamepad number for pad bindings.
        /// </summary>
        public int controllerNo;
        /// <summary>
        /// None, the default value, marks a slot as free for GetFreeInput.
        /// </summary>
        public ControllerType ctrlType;
        public KeyCode key;
        public GamepadButton button;
    }

    [Serializable]
    public class InputConfig
    {
        /// <summary>
        /// SetDefaultControllerGamepadAndKeyboard fills slot 0 with a key and slot 1 with a pad
        /// button.
        /// </summary>
        public Input[] inputs = new Input[] { new Input(), new Input() };
    }

    public static ZInputSystem Instance;

    public TouchManager _touchManager;

    /// <summary>
    /// Toggled only by OnInputBoxSelected and OnInputBoxDeselected.
    /// </summary>
    bool _inputBoxSelected;

    void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Tab 0 gets the global hotkeys, and tab 1 gets arrow-key defaults plus gamepad 1 defaults.
    /// </summary>
    public static Dictionary<(GameInput, int), InputConfig> GetDefaultSave()
    {
        Dictionary<(GameInput, int), InputConfig> data = new Dictionary<(GameInput, int), InputConfig>();
        SetDefaultGlobals(data);
        SetDefaultControllerGamepadAndKeyboard(data, 1, 1);
        return data;
    }

    public static void SetDefaultGlobals(Dictionary<(GameInput, int), InputConfig> data)
    {
        AddKey(data, GameInput.Run, 0, KeyCode.F1);
        AddKey(data, GameInput.SaveState, 0, KeyCode.F2);
        AddKey(data, GameInput.StateSelect, 0, KeyCode.F3);
        AddKey(data, GameInput.LoadState, 0, KeyCode.F4);
        AddKey(data, GameInput.DisableBG0, 0, KeyCode.Alpha1);
        AddKey(data, GameInput.DisableBG1, 0, KeyCode.Alpha2);
        AddKey(data, GameInput.DisableBG2, 0, KeyCode.Alpha3);
        AddKey(data, GameInput.DisableBG3, 0, KeyCode.Alpha4);
        AddKey(data, GameInput.DisableObj, 0, KeyCode.Alpha5);
        AddKey(data, GameInput.Rewind, 0, KeyCode.R);
        AddKey(data, GameInput.FastForward, 0, KeyCode.Tab);
    }

    public static void SetDefaultControllerKeyboard(Dictionary<(GameInput, int), InputConfig> data, int tabNo)
    {
        AddKey(data, GameInput.Up, tabNo, KeyCode.UpArrow);
        AddKey(data, GameInput.Down, tabNo, KeyCode.DownArrow);
        AddKey(data, GameInput.Left, tabNo, KeyCode.LeftArrow);
        AddKey(data, GameInput.Right, tabNo, KeyCode.RightArrow);
        AddKey(data, GameInput.A, tabNo, KeyCode.X);
        AddKey(data, GameInput.B, tabNo, KeyCode.Z);
        AddKey(data, GameInput.X, tabNo, KeyCode.S);
        AddKey(data, GameInput.Y, tabNo, KeyCode.A);
        AddKey(data, GameInput.L, tabNo, KeyCode.Q);
        AddKey(data, GameInput.R, tabNo, KeyCode.W);
        AddKey(data, GameInput.Start, tabNo, KeyCode.Return);
        AddKey(data, GameInput.Select, tabNo, KeyCode.RightShift);
    }

    public static void SetDefaultControllerGamepad(Dictionary<(GameInput, int), InputConfig> data, int tabNo, int controllerNo)
    {
        AddButton(data, GameInput.Up, tabNo, controllerNo, GamepadButton.DpadUp);
        AddButton(data, GameInput.Down, tabNo, controllerNo, GamepadButton.DpadDown);
        AddButton(data, GameInput.Left, tabNo, controllerNo, GamepadButton.DpadLeft);
        AddButton(data, GameInput.Right, tabNo, controllerNo, GamepadButton.DpadRight);
        AddButton(data, GameInput.A, tabNo, controllerNo, GamepadButton.East);
        AddButton(data, GameInput.B, tabNo, controllerNo, GamepadButton.South);
        AddButton(data, GameInput.X, tabNo, controllerNo, GamepadButton.North);
        AddButton(data, GameInput.Y, tabNo, controllerNo, GamepadButton.West);
        AddButton(data, GameInput.L, tabNo, controllerNo, GamepadButton.LeftShoulder);
        AddButton(data, GameInput.R, tabNo, controllerNo, GamepadButton.RightShoulder);
        AddButton(data, GameInput.Start, tabNo, controllerNo, GamepadButton.Start);
        AddButton(data, GameInput.Select, tabNo, controllerNo, GamepadButton.Select);
    }

    public static void SetDefaultControllerGamepadAndKeyboard(Dictionary<(GameInput, int), InputConfig> data, int tabNo, int controllerNo)
    {
        // The order matters: the key takes the first free slot and the button the next one. On a
        // tab with both slots already bound, both calls land on slot 1, which ends as a pad
        // binding.
        SetDefaultControllerKeyboard(data, tabNo);
        SetDefaultControllerGamepad(data, tabNo, controllerNo);
    }

    static void AddKey(Dictionary<(GameInput, int), InputConfig> data, GameInput gameInput, int tabNo, KeyCode key)
    {
        // Only the type, controllerNo and key are set; a reused slot keeps its old button value,
        // which is ignored for keyboard type.
        Input input = GetFreeInput(data, gameInput, tabNo);
        input.controllerNo = 0;
        input.ctrlType = ControllerType.Keyboard;
        input.key = key;
    }

    static void AddButton(Dictionary<(GameInput, int), InputConfig> data, GameInput gameInput, int tabNo, int controllerNo, GamepadButton button)
    {
        Input input = GetFreeInput(data, gameInput, tabNo);
        input.controllerNo = controllerNo;
        input.ctrlType = ControllerType.Gamepad;
        input.button = button;
    }

    // The first unbound slot of the input's config, or the last slot when all are bound.
    static Input GetFreeInput(Dictionary<(GameInput, int), InputConfig> data, GameInput gameInput, int tabNo)
    {
        // A missing key first gets a new config with two free slots.
        if (!data.ContainsKey((gameInput, tabNo)))
        {
            data.Add((gameInput, tabNo), new InputConfig());
        }
        Input[] inputs = data[(gameInput, tabNo)].inputs;
        foreach (Input input in inputs)
        {
            if (input.ctrlType == ControllerType.None)
                return input;
        }
        // Example: with both slots bound, the second slot is returned and overwritten.
        return inputs[inputs.Length - 1];
    }

    public void RemoveInputDataOfController(Dictionary<(GameInput, int), InputConfig> data, int tabNo)
    {
        // Keys are collected first so the dictionary is not changed while its keys are enumerated.
        // A tabNo of 0 removes the global hotkeys.
        List<(GameInput, int)> keys = new List<(GameInput, int)>();
        foreach ((GameInput, int) key in data.Keys)
        {
            if (key.Item2 == tabNo)
                keys.Add(key);
        }
        foreach ((GameInput, int) key in keys)
        {
            data.Remove(key);
        }
    }

    Dictionary<(GameInput, int), InputConfig> InputData
    {
        // Returns the live settings dictionary, so MainMenuManager.Instance must already exist.
        get { return MainMenuManager.Instance.mainMenuSettings.inputData; }
    }

    // Gamepad bindings are kept and shown, but there is no gamepad device to read: only keys are read.
    bool IsDown(InputConfig config, bool thisFrame)
    {
        // thisFrame selects GetKeyDown, a key that went down this frame, over GetKey, a key that
        // is held. Either keyboard slot is enough.
        foreach (Input input in config.inputs)
        {
            if (input.ctrlType != ControllerType.Keyboard)
                continue;
            if (thisFrame ? UnityEngine.Input.GetKeyDown(input.key) : UnityEngine.Input.GetKey(input.key))
                return true;
        }
        return false;
    }

    bool IsDown(int controllerNo, GameInput gameInput, bool thisFrame)
    {
        if (_inputBoxSelected)
            return false;
        InputConfig config;
        // An input with no entry for this controller tab counts as not pressed.
        if (!InputData.TryGetValue((gameInput, controllerNo), out config))
            return false;
        return IsDown(config, thisFrame);
    }

    // Menu navigation: the input pressed this frame on any controller.
    bool AnyControllerPressedUI(GameInput gameInput)
    {
        if (_inputBoxSelected)
            return false;
        foreach (KeyValuePair<(GameInput, int), InputConfig> entry in InputData)
        {
            // Item2 > 0 skips tab 0, so global hotkeys never drive menu navigation.
            if (entry.Key.Item1 == gameInput && entry.Key.Item2 > 0 && IsDown(entry.Value, true))
                return true;
        }
        return false;
    }

    public bool ButtonPressed(int controllerNo, GameInput gameInput)
    {
        return IsDown(controllerNo, gameInput, false);
    }

    public bool ButtonPressedThisFrame(int controllerNo, GameInput gameInput)
    {
        return IsDown(controllerNo, gameInput, true);
    }

    /// <summary>
    /// Keyboard-only input gives no analog level: the result is either 1 or 0.
    /// </summary>
    public float ButtonStrength(int controllerNo, GameInput gameInput)
    {
        return ButtonPressed(controllerNo, gameInput) ? 1.0f : 0.0f;
    }

    // In game only the Escape key opens the menu; elsewhere the cancel button closes too.
    public bool EscapePressed(bool inGame = false)
    {
        if (_inputBoxSelected)
            return false;
        // Escape works whatever the bindings are, unless an input box is selected.
        if (UnityEngine.Input.GetKeyDown(KeyCode.Escape))
            return true;
        if (inGame)
            return false;
        // Cancel is B by default and A when swapAcceptCancel is set; AcceptPressedUI uses the
        // opposite button.
        return AnyControllerPressedUI(MainMenuManager.Instance.mainMenuSettings.swapAcceptCancel ? GameInput.A : GameInput.B);
    }

    public bool AcceptPressedUI()
    {
        if (_inputBoxSelected)
            return false;
        // Return always accepts, in addition to the bound accept button.
        if (UnityEngine.Input.GetKeyDown(KeyCode.Return))
            return true;
        return AnyControllerPressedUI(MainMenuManager.Instance.mainMenuSettings.swapAcceptCancel ? GameInput.B : GameInput.A);
    }

    /// <summary>
    /// This and the wrappers below report a press this frame on any tab above 0.
    /// </summary>
    public bool TopButtonPressedUI()
    {
        return AnyControllerPressedUI(GameInput.X);
    }

    public bool UpPressedUI()
    {
        return AnyControllerPressedUI(GameInput.Up);
    }

    public bool DownPressedUI()
    {
        return AnyControllerPressedUI(GameInput.Down);
    }

    public bool LeftPressedUI()
    {
        return AnyControllerPressedUI(GameInput.Left);
    }

    public bool RightPressedUI()
    {
        return AnyControllerPressedUI(GameInput.Right);
    }

    public bool LButtonPressedUI()
    {
        return AnyControllerPressedUI(GameInput.L);
    }

    public bool RButtonPressedUI()
    {
        return AnyControllerPressedUI(GameInput.R);
    }

    // The right stick's deflection sets the game speed (rightStickGameSpeed); with no gamepad device it stays 0.
    public float GetRewindValue()
    {
        return 0.0f;
    }

    /// <summary>
    /// Always 0, like GetRewindValue.
    /// </summary>
    public float GetFFValue()
    {
        return 0.0f;
    }

    // Binds the first key that went down this frame to input; Escape is left to the caller, which clears with it.
    public bool CheckForAnyKeyOrButton(Input input)
    {
        if (_inputBoxSelected)
            return false;
        // Keys are tried in KeyCode's value order, so with several down the lowest value wins. The
        // result is always a keyboard binding; the button field is left as it was.
        foreach (KeyCode key in Enum.GetValues(typeof(KeyCode)))
        {
            if (key == KeyCode.None || key == KeyCode.Escape)
                continue;
            if (UnityEngine.Input.GetKeyDown(key))
            {
                input.controllerNo = 0;
                input.ctrlType = ControllerType.Keyboard;
                input.key = key;
                return true;
            }
        }
        return false;
    }

    // No rumble device is present.
    public void SetRumble(int controllerNo, float lowFrequency, float highFrequency)
    {
    }

    /// <summary>
    /// Until OnInputBoxDeselected is called, every key query in this class returns false.
    /// </summary>
    public void OnInputBoxSelected()
    {
        _inputBoxSelected = true;
    }

    public void OnInputBoxDeselected()
    {
        _inputBoxSelected = false;
    }
}
