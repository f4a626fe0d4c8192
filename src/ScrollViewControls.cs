/*
 * Keeps a current index over a list of entries and moves it with directional and shoulder input.
 * It highlights the entry whose own index matches and scrolls the content so the chosen row lies
 * vertically inside the viewport. Owners fill entries, through Reset or directly, before Update
 * runs, and may listen on onEntryChanged, which is raised after each highlight pass. Keyboard
 * moves treat _curEntry as a list position while highlighting compares it with each entry's index,
 * and the two agree when entries are indexed 0, 1, 2 in list order.
 */
using System.Collections.Generic;
using UnityEngine;
public class ScrollViewControls : MonoBehaviour
{
    public List<ScrollViewControlEntry> entries { get; set; }
    public int _curEntry { get; set; }
    public Transform scrollContent;
    public RectTransform viewPort;
    public int numEntriesPerPage = 9;
    public System.Action onEntryChanged;
    public void Reset()
    {
        entries = new List<ScrollViewControlEntry>();
        _curEntry = 0;
    }
    public void OnSelected(int idx)
    {
        _curEntry = idx;
        UpdateSelectedEntry();
    }
    /// <summary>
    /// Entries whose index equals _curEntry are lit and all others are turned off, so a value that
    /// matches no entry clears every highlight.
    /// </summary>
    public void UpdateSelectedEntry()
    {
        foreach(ScrollViewControlEntry ent in entries)
        {
            ent.SetSelected(ent.GetIndex() == _curEntry);
        }
        if(onEntryChanged != null)
        {
            onEntryChanged();
        }
    }
    bool RectOverlaps(RectTransform a, RectTransform b)
    {
        Vector3[] aCorners = new Vector3[4];
        Vector3[] bCorners = new Vector3[4];
        // Corners come back bottom-left, top-left, top-right, bottom-right, so corners 0 and 2
        // span the world-space rect.
        a.GetWorldCorners(aCorners);
        b.GetWorldCorners(bCorners);
        Rect aRect = new Rect(aCorners[0].x, aCorners[0].y, (aCorners[2].x - aCorners[0].x), (aCorners[2].y - aCorners[0].y));
        Rect bRect = new Rect(bCorners[0].x, bCorners[0].y, (bCorners[2].x - bCorners[0].x), (bCorners[2].y - bCorners[0].y));
        return aRect.Overlaps(bRect);
    }
    bool RectContainsAnother(RectTransform rct, RectTransform smallRect)
    {
        Rect outerRect = GetWorldRect(rct);

        Rect innerRect = GetWorldRect(smallRect);
        // Only vertical extents are compared, so a row wider than the viewport still counts as
        // contained.
        if (outerRect.yMin <= innerRect.yMin && outerRect.yMax >= innerRect.yMax)
        {
            return true;
        }
        else return false;
    }
    Rect GetWorldRect(RectTransform rectTransform)
    {
        Vector3[] corners = new Vector3[4];
        rectTransform.GetWorldCorners(corners);
        return new Rect(corners[0].x, corners[0].y, corners[2].x - corners[0].x, corners[2].y - corners[0].y);
    }
    Vector3 GetRectTransformCenterWorldPoint(RectTransform rectTransform)
    {
        return rectTransform.TransformPoint(rectTransform.rect.center);
    }
    void CheckScrolling(RectTransform rct, RectTransform smallRect, Transform content)
    {
        // Content moves 10 world units per step toward the row until the row fits vertically; a
        // row 25 units below the viewport takes three steps. The cap of 10000 steps ends the loop
        // when a row can never fit, such as one taller than the viewport.
        for(int i = 0; !RectContainsAnother(rct, smallRect) && i < 10000; i++)
        {
            if(GetRectTransformCenterWorldPoint(rct).y > GetRectTransformCenterWorldPoint(smallRect).y)
            {
                content.transform.position += new Vector3(0, 10, 0);
            }
            else
            {
                content.transform.position -= new Vector3(0, 10, 0);
            }
        }
    }
	/// <summary>
	/// Up and down move by one, L and R by a page; the index is clamped to the list, and an empty
	/// list ignores them.
	/// </summary>
	void Update()
	{
        if (entries.Count == 0)
        {
            return;
        }
        if (ZInputSystem.Instance.UpPressedUI())
        {
            _curEntry = Mathf.Max(0, _curEntry - 1);
            CheckScrolling(viewPort, entries[_curEntry].rect, scrollContent);
            UpdateSelectedEntry();
        }
        if (ZInputSystem.Instance.DownPressedUI())
        {
            _curEntry = Mathf.Min(_curEntry + 1, entries.Count - 1);
            CheckScrolling(viewPort, entries[_curEntry].rect, scrollContent);
            UpdateSelectedEntry();
        }
        if (ZInputSystem.Instance.LButtonPressedUI())
        {
            // A page is numEntriesPerPage entries. With 9 per page, L from 4 goes to 0 rather than
            // -5, and with 20 entries R from 13 stops at 19.
            _curEntry = Mathf.Max(0, _curEntry - numEntriesPerPage);
            CheckScrolling(viewPort, entries[_curEntry].rect, scrollContent);
            UpdateSelectedEntry();
        }
        if (ZInputSystem.Instance.RButtonPressedUI())
        {
            _curEntry = Mathf.Min(_curEntry + numEntriesPerPage, entries.Count - 1);
            CheckScrolling(viewPort, entries[_curEntry].rect, scrollContent);
            UpdateSelectedEntry();
        }
        ZInputSystem.Instance.AcceptPressedUI();
	}
}
