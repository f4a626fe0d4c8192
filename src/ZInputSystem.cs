using System;
using UnityEngine;
public class ZInputSystem : MonoBehaviour
{
    public enum GameInput { Run, SaveState, StateSelect, LoadState, DisableBG0, DisableBG1, DisableBG2, DisableBG3, DisableObj, Rewind, FastForward }
    public enum ControllerType { }
    [Serializable] public class Input { }
    [Serializable] public class InputConfig { }
}
