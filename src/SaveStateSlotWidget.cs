using UnityEngine;
public class SaveStateSlotWidget : MonoBehaviour
{
}
