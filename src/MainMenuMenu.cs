/*
 * Keeps one selected entry of a vertical menu, moves it with up and down and clicks it with
 * accept; the selected entry's attached sub-menu is opened and the previous one's closed. While
 * disabled, no highlight shows and input is ignored.
 */
using UnityEngine;

public class MainMenuMenu : MonoBehaviour
{
    public MainMenuMenuEntry[] entries;
    int _curEntry;
    /// <summary>
    /// While false, no entry shows as selected, Update reads no input and IsMenuActive reports
    /// false.
    /// </summary>
    bool _entryEnabled = true;
    bool _overlayWasOpen;

    void OnEnable()
    {
        SetSelected();
        // The remembered entry reopens its sub-menu each time the menu is shown again; an empty
        // menu has no entry to index.
        if (entries.Length > 0 && entries[_curEntry].attachedSubMenu != null)
        {
            MainMenuManager.Instance.TurnOnSubMenu(entries[_curEntry]);
        }
    }

    public void DisableMenuEntry()
    {
        _entryEnabled = false;
        SetSelected();
    }

    public void EnableMenuEntry()
    {
        _entryEnabled = true;
        SetSelected();
    }

    public bool IsMenuActive()
    {
        return gameObject.activeSelf && _entryEnabled;
    }

    public bool IsMenuEntryDisabled()
    {
        return !_entryEnabled;
    }

    void SetSelected()
    {
        for (int i = 0; i < entries.Length; i++)
        {
            entries[i].SetSelected(_entryEnabled && i == _curEntry);
        }
    }

    void Select(int idx)
    {
        if (idx == _curEntry)
            return;
        // Only one sub-menu is open at a time, so the old entry's is closed before the index
        // changes.
        if (entries[_curEntry].attachedSubMenu != null)
        {
            MainMenuManager.Instance.TurnOffSubMenu();
        }
        _curEntry = idx;
        if (entries[_curEntry].attachedSubMenu != null)
        {
            MainMenuManager.Instance.TurnOnSubMenu(entries[_curEntry]);
        }
        MainMenuManager.Instance.AudioClick();
        SetSelected();
    }

    void Update()
    {
        // A key that closed an overlay this frame is the overlay's: read none until a frame without one.
        bool overlayWasOpen = _overlayWasOpen;
        _overlayWasOpen = MainMenuManager.Instance.IsInputDisabled();
        if (overlayWasOpen || _overlayWasOpen || !_entryEnabled || entries.Length == 0)
            return;
        // While the selected entry's sub-menu has the focus, the sub-menu navigates instead.
        MainMenuMenu subMenu = entries[_curEntry].attachedSubMenu;
        if (subMenu != null && subMenu.IsMenuActive())
            return;

        if (ZInputSystem.Instance.UpPressedUI())
        {
            // Clamped at both ends without wrapping: up at entry 0 selects 0 again, which Select
            // ignores with no click sound.
            Select(Mathf.Max(0, _curEntry - 1));
        }
        if (ZInputSystem.Instance.DownPressedUI())
        {
            Select(Mathf.Min(_curEntry + 1, entries.Length - 1));
        }
        if (ZInputSystem.Instance.AcceptPressedUI())
        {
            entries[_curEntry].OnClick();
        }
    }
}
