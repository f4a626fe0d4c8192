using UnityEngine;
public class SceneConfig : MonoBehaviour
{
}
