/*
 * One row of a ScrollViewControls list: it keeps the index given by Init, shows or hides its
 * highlight, and on pointer hover makes that index the list's current entry.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

public class ScrollViewControlEntry : MonoBehaviour, IPointerEnterHandler
{
    public RectTransform rect;
    public GameObject highlight;
    public ScrollViewControls controls;
    public TextMeshProUGUI text;
    private int _index;
    public void Init(int idx)
    {
        _index = idx;
    }
    public void SetSelected(bool selected)
    {
        highlight.SetActive(selected);
    }
    public void OnClicked()
    {
        
    }
    public void OnPointerEnter(PointerEventData eventData)
    {
        controls.OnSelected(_index);
    }
    public int GetIndex()
    {
        return _index;
    }
}
