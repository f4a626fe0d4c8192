/*
 * A top-level menu button whose pressed state shows its highlight and its menu together; clicks
 * are ignored while disabled, otherwise they play a click and go to ButtonPressed.
 */
using UnityEngine;

public class MainMenuEntry : MonoBehaviour
{
    public MainMenuMenu menu;
    public GameObject highlight;
    public GameObject disabled;
    bool _disabled;

    public void SetPressedState(bool pressed)
    {
        highlight.SetActive(pressed);
        menu.gameObject.SetActive(pressed);
    }

    public void SetDisableState(bool disable)
    {
        _disabled = disable;
        disabled.SetActive(disable);
    }

    public void OnClick()
    {
        if (_disabled)
            return;
        MainMenuManager.Instance.AudioClick();
        MainMenuManager.Instance.ButtonPressed(this);
    }
}
