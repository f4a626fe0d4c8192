using System;
using UnityEngine;
public class DSPAudio : MonoBehaviour
{
    [Serializable] public class SaveStateData { }
    [Serializable] public class VoiceModState { }
    [Serializable] public class VoiceState { }
}
