using System;
using UnityEngine;
public class SNESPPU : MonoBehaviour
{
    [Serializable] public class PPUParams { }
}
