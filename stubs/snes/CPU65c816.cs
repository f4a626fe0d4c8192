using System;
using UnityEngine;
public class CPU65c816 : MonoBehaviour
{
    [Serializable] public class SaveState65816 { }
}
