/*
 * Resolution picker overlay: on enable it plays the overlay sound, registers itself in the main
 * menu's overlay list and rebuilds one list entry per distinct screen size that is at least 4:3
 * wide, cloning a hidden template entry. Each entry's index is its position in Screen.resolutions.
 * A click applies the resolution at the scroll control's current index and keeps the fullscreen
 * mode. Every frame it shows the current size and closes on escape or accept, and disabling
 * removes it from the overlay list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
public class OptionsOverlay : MonoBehaviour
{
    public ScrollViewControls resControl;
    public ScrollViewControlEntry resControlEntry;
    public TextMeshProUGUI curRes;
	void OnEnable()
	{
        MainMenuManager.Instance.AudioOpenOverlay();
        MainMenuManager.Instance.overlays.Add(gameObject);
        RefreshResolutionList();
	}
	void RefreshResolutionList()
	{
        // Widgets from an earlier opening are destroyed before the list is rebuilt, so enabling
        // the overlay again does not duplicate rows.
        foreach (ScrollViewControlEntry widg in entries)
        {
            Destroy(widg.gameObject);
        }
        resControl.Reset();
        resControlEntry.gameObject.SetActive(false);
        entries = new List<ScrollViewControlEntry>();
        resControl.entries = new List<ScrollViewControlEntry>();
        int ct = 0;
        List<(int, int)> resAdded = new List<(int, int)>();
        foreach (Resolution res in Screen.resolutions) {
            float aspect = (float)res.width / (float)res.height;
            
            // Narrower modes are dropped because the cut-off is about 1.3233: 800x600 (1.333)
            // passes and 1280x1024 (1.25) does not. A size already added, such as the same size at
            // another refresh rate, is skipped.
            if (aspect >= (4f / 3f) - 0.01f && !resAdded.Contains((res.width, res.height)))
            {
                ScrollViewControlEntry widget = Instantiate(resControlEntry, resControlEntry.transform.parent);
                widget.Init(ct);
                widget.gameObject.SetActive(true);
                widget.text.text = res.width.ToString() + "x" + res.height.ToString();
                entries.Add(widget);
                resControl.entries.Add(widget);
                resAdded.Add((res.width, res.height));
            }
            // ct advances for skipped modes too, so entry indices can have gaps and follow
            // Screen.resolutions rather than the position in the list.
            ct++;
        }
        resControl.UpdateSelectedEntry(); 
    }
    void AddRes(int entryNo, string st)
    {
        ScrollViewControlEntry widget = Instantiate(resControlEntry, resControlEntry.transform.parent);
        widget.Init(entryNo);
        widget.gameObject.SetActive(true);
        widget.text.text = st;
        entries.Add(widget);
        resControl.entries.Add(widget);
    }
    public void OnResolutionClicked()
    {
        Debug.Log(resControl._curEntry);
        int sel = resControl._curEntry;
        Resolution[] resolutions = Screen.resolutions;
        // sel is used directly as an index into Screen.resolutions, matching the ct each entry was
        // given in RefreshResolutionList.
        Screen.SetResolution(resolutions[sel].width, resolutions[sel].height, Screen.fullScreen);
    }
    private void OnDisable()
    {
        MainMenuManager.Instance.overlays.Remove(gameObject);
    }
    private Vector2Int[] mobileRes = new Vector2Int[]
    {
        new Vector2Int(796, 448),
        new Vector2Int(1137, 480),
        new Vector2Int(960, 720),
        new Vector2Int(1194, 896),
        new Vector2Int(1920, 1080)
    };
    private List<ScrollViewControlEntry> entries = new List<ScrollViewControlEntry>();
	void Update()
	{
        if (ZInputSystem.Instance.EscapePressed())
        {
            gameObject.SetActive(false);
        }
        if (ZInputSystem.Instance.AcceptPressedUI())
        {
            gameObject.SetActive(false);
        }
        int w = Screen.width;
        int h = Screen.height;
        curRes.text = "Current Resolution: " + w.ToString() + " x " + h.ToString();
	}
    public void OnClose()
    {
        gameObject.SetActive(false);
    }
}
