/*
 * Tracks which grid entry is selected and moves that selection with directional UI input. It also
 * scrolls a content transform until the chosen entry fits vertically inside a viewport. Selection
 * lives in _curEntry and _enabled, and every change goes through UpdateSelectedEntry, which
 * highlights the matching entry and raises onEntryChanged. While enabled, Update polls
 * ZInputSystem each frame and calls MoveToNextEntry, which needs a non-empty entries list that
 * contains position _curEntry.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GridScrollViewControls : MonoBehaviour
{
	/// <summary>
	/// Gives an empty list and selection 0. It leaves _enabled alone and refreshes no highlight.
	/// </summary>
	public void Reset()
	{
		this.entries = new List<GridScrollViewControlEntry>();
		this._curEntry = 0;
	}

	public void OnSelected(int idx)
	{
		this._curEntry = idx;
		this.UpdateSelectedEntry();
	}

	public void SetEnabled(bool enabled)
	{
		this._enabled = enabled;
		this.UpdateSelectedEntry();
	}

	/// <summary>
	/// The index is ignored; hovering only raises the callback.
	/// </summary>
	public void OnHover(int idx)
	{
		if (this.onHover != null)
		{
			this.onHover();
		}
	}

	public void UpdateSelectedEntry()
	{
		foreach (GridScrollViewControlEntry entry in this.entries)
		{
			// An entry is lit only when its own GetIndex equals _curEntry and the control is
			// enabled, so disabling clears every highlight. MoveToNextEntry counts list positions,
			// so the two agree when each entry's index matches its position.
			entry.SetSelected(entry.GetIndex() == this._curEntry && this._enabled);
		}
		if (this.onEntryChanged != null)
		{
			this.onEntryChanged();
		}
	}

	private bool RectOverlaps(RectTransform a, RectTransform b)
	{
		Vector3[] cornersA = new Vector3[4];
		Vector3[] cornersB = new Vector3[4];
		a.GetWorldCorners(cornersA);
		b.GetWorldCorners(cornersB);
		// Corner 0 is bottom-left and corner 2 is top-right, giving an axis-aligned world rect.
		Rect rectA = new Rect(cornersA[0].x, cornersA[0].y, cornersA[2].x - cornersA[0].x, cornersA[2].y - cornersA[0].y);
		Rect rectB = new Rect(cornersB[0].x, cornersB[0].y, cornersB[2].x - cornersB[0].x, cornersB[2].y - cornersB[0].y);
		return rectA.Overlaps(rectB);
	}

	private bool RectContainsAnother(RectTransform rct, RectTransform smallRect)
	{
		Rect outerRect = this.GetWorldRect(rct);
		Rect innerRect = this.GetWorldRect(smallRect);
		// Only vertical extents are compared. For example, an outer span of y 0..500 does not
		// contain an inner span of 480..520, because 500 < 520.
		return outerRect.yMin <= innerRect.yMin && outerRect.yMax >= innerRect.yMax;
	}

	private Rect GetWorldRect(RectTransform rectTransform)
	{
		Vector3[] corners = new Vector3[4];
		rectTransform.GetWorldCorners(corners);
		return new Rect(corners[0].x, corners[0].y, corners[2].x - corners[0].x, corners[2].y - corners[0].y);
	}

	private Vector3 GetRectTransformCenterWorldPoint(RectTransform rectTransform)
	{
		return rectTransform.TransformPoint(rectTransform.rect.center);
	}

	private void CheckScrolling(RectTransform rct, RectTransform smallRect, Transform content)
	{
		int attempts = 0;
		// Content moves 10 world units per pass until the entry fits. The cap of 1000 passes stops
		// the loop when an entry taller than the viewport can never fit.
		while (!this.RectContainsAnother(rct, smallRect) && attempts < 1000)
		{
			// A viewport centre above the entry's centre means the entry sits lower, so the
			// content is raised.
			if (this.GetRectTransformCenterWorldPoint(rct).y > this.GetRectTransformCenterWorldPoint(smallRect).y)
			{
				content.transform.position += new Vector3(0f, 10f, 0f);
			}
			else
			{
				content.transform.position -= new Vector3(0f, 10f, 0f);
			}
			attempts++;
		}
	}

	private void MoveToNextEntry(Vector3 dir)
	{
		GridScrollViewControlEntry currentEntry = this.entries[this._curEntry];
		int index = 0;
		float bestDistance = float.MaxValue;
		int previousEntry = this._curEntry;
		foreach (GridScrollViewControlEntry candidate in this.entries)
		{
			// A candidate must lie almost exactly along dir: the dot product of unit vectors must
			// be at least 0.9999, within about 0.8 degrees. The nearest such entry wins, and index
			// is its list position.
			if (index != this._curEntry && Vector3.Dot(dir, (candidate.transform.position - currentEntry.transform.position).normalized) >= 0.9999f && bestDistance > (candidate.transform.position - currentEntry.transform.position).magnitude)
			{
				this._curEntry = index;
				bestDistance = (candidate.transform.position - currentEntry.transform.position).magnitude;
			}
			index++;
		}
		// With no aligned candidate, left and right fall back to the previous or next list
		// position, clamped at the ends. Up and down have no fallback.
		if (this._curEntry == previousEntry && dir.x > 0.5f && this._curEntry < this.entries.Count - 1)
		{
			this._curEntry++;
		}
		if (this._curEntry == previousEntry && dir.x < -0.5f && this._curEntry > 0)
		{
			this._curEntry--;
		}
		if (this._curEntry != previousEntry)
		{
			this.UpdateSelectedEntry();
			this.CheckScrolling(this.viewPort, this.entries[this._curEntry].rect, this.scrollContent);
		}
	}

	private void Update()
	{
		if (!this._enabled)
		{
			return;
		}
		// Each direction is checked separately, so several presses in one frame apply in the order
		// up, down, left, right.
		if (ZInputSystem.Instance.UpPressedUI())
		{
			this.MoveToNextEntry(new Vector3(0f, 1f, 0f));
		}
		if (ZInputSystem.Instance.DownPressedUI())
		{
			this.MoveToNextEntry(new Vector3(0f, -1f, 0f));
		}
		if (ZInputSystem.Instance.LeftPressedUI())
		{
			this.MoveToNextEntry(new Vector3(-1f, 0f, 0f));
		}
		if (ZInputSystem.Instance.RightPressedUI())
		{
			this.MoveToNextEntry(new Vector3(1f, 0f, 0f));
		}
	}

	public int numEntriesPerPage = 9;

	public Transform scrollContent;

	public RectTransform viewPort;

	public Action onEntryChanged;

	public Action onHover;

	public List<GridScrollViewControlEntry> entries { get; set; }

	public int _curEntry { get; set; }

	public bool _enabled { get; set; }
}
