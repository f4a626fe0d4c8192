/*
 * Shows or hides a tab's highlight object on request.
 */
using UnityEngine;

public class UITab : MonoBehaviour
{
    public GameObject highlight;

    public void SetTabEnabled(bool enabled)
    {
        highlight.SetActive(enabled);
    }
}
