using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Toggles a screen colour-pick mode and keeps the palette list and its swatches in step.
/// </summary>
public class ColorPickerWidget : MonoBehaviour
{
    public MaterialEditor materialEditor;
    public PreviewWidget previewWidget;
    public Button colorPickedButton;
    public Image colorPickerImage;
    public ColorWidget colorWidget;

    List<ColorWidget> colorWidgets = new List<ColorWidget>();

    List<int> colorList;

    SetDirty setDirty;

    bool clicked;

    float timer;
    public void Initialize(List<int> colors, SetDirty setDirtyFunc)
    {
        setDirty = setDirtyFunc;
        colorList = colors;
        RefreshList();
    }

    public void Reset()
    {
        clicked = false;
        colorPickerImage.color = Color.white;
        previewWidget.curPicker = null;
    }

    public void OnClickedColorPick()
    {
        // ResetPickers clears this picker's state too, so the old value is captured first.
        bool wasClicked = clicked; //Restore the old state after resetting pickers
        materialEditor.ResetPickers();
        ExecuteEvents.Execute(colorPickedButton.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerEnterHandler); //Hack to restore the hover state after resetting pickers
        clicked = !wasClicked;
        colorPickerImage.color = Color.white;
        timer = 0;
        if (clicked)
        {
            // Assignment replaces any other picker's callback, so only one picker is active at a
            // time.
            previewWidget.curPicker = new PreviewWidget.CurPicker(ColorPicked); // DOnt use += as this is meant to be cleared out at this stage!
            // Colours are picked from the unlit render so lighting doesn't shift them.
            materialEditor.mainMenuManager.uiInterface.RefreshVisualsWithNoLighting();
        }
        else
        {
            previewWidget.curPicker = null;

        }
    }

    void ColorPicked(int col, int index)
    {
        if (gameObject.activeInHierarchy) //Bit of a hack - don't add with trigger pull
        {
            // Duplicates are ignored, so the list holds each colour value once and dirty is
            // only raised on a real change.
            if (!colorList.Contains(col))
            {
                colorList.Add(col);
                RefreshList();
                setDirty.Invoke();
            }
        }
    }

    /// <summary>
    /// Rebuilt from scratch; the hidden template widget is cloned once per colour.
    /// </summary>
    void RefreshList()
    {
        //Destroy the child widgets
        foreach (var widget in colorWidgets)
        {
            if (widget != null)
                Destroy(widget.gameObject);
        }

        colorWidgets = new List<ColorWidget>();

        //Create new ones from the color list
        foreach (var item in colorList)
        {
            ColorWidget newWidget = Instantiate(colorWidget, colorWidget.transform.parent);
            newWidget.Init(item);
            newWidget.gameObject.SetActive(true);
            colorWidgets.Add(newWidget);
        }
    }

    public void ClickedColor(ColorWidget widget)
    {
        //Remove from palette
        if (colorList.Contains(widget.GetColorInt()))
        {
            colorList.Remove(widget.GetColorInt());
            RefreshList();
            setDirty.Invoke();
        }


    }

    void Update()
    {
        if (clicked)
        {
            // Timer runs down at double speed and wraps by 1.5, giving a 0.75 s cycle alternating
            // grey and white while picking.
            timer -= Time.deltaTime * 2;
            if (timer < 0)
                timer += 1.5f;
            colorPickerImage.color = timer > 0.75f ? Color.gray : Color.white;
        }
    }

    public delegate void SetDirty();
}
