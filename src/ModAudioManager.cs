using UnityEngine;
public class ModAudioManager : MonoBehaviour
{
}
