using UnityEngine;
public class ModUIManager : MonoBehaviour
{
}
