/*
 * Represents one cell of a grid scroll view. Init stores its index, and SetSelected shows or hides
 * the highlight. Pointer hover reports that index to the owning GridScrollViewControls as both a
 * selection and a hover.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

public class GridScrollViewControlEntry : MonoBehaviour, IPointerEnterHandler
{
    public RectTransform rect;
    public GameObject highlight;
    public GridScrollViewControls controls;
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
        controls.OnHover(_index);
    }

    public int GetIndex()
    {
        return _index;
    }
}
