using System;
using UnityEngine;
public class CPUSPC700 : MonoBehaviour
{
    [Serializable] public class SaveStateSPC700 { }
}
