/*
 * Turns pointer activity over one history entry into widget manager calls. Entering or moving
 * reports the stored memory state with this widget's world position, not the pointer's. Leaving
 * reports an exit. A left press while inside hands the state to the manager.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class HistoryWidget : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerMoveHandler, IPointerDownHandler, IPointerUpHandler
{
    public RectTransform rect;
    bool pointerInside;
    public int widgetNo;
    public WidgetManager widgetManager;

    public Image img;

    EmuUIInterface.MemoryState memState;

    public void Init(EmuUIInterface.MemoryState mstate, Color col)
    {
        memState = mstate;
        img.color = col;
        
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        pointerInside = true;
        ProcessScrub(eventData);
    
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            // The flag is set on enter and cleared on exit, so a press counts only after the
            // pointer has entered.
            if (pointerInside)
            {
                widgetManager.HistoryClick(memState);
            }
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        pointerInside = false;
        widgetManager.HistoryExit();
    }

    public void OnPointerMove(PointerEventData eventData)
    {
      
        ProcessScrub(eventData);
    }

    void ProcessScrub(PointerEventData eventData)
    {
        widgetManager.HistoryReport(memState, this.transform.position);
    }

}
