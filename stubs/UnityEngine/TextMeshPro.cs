// Part of the stand-in for the Unity engine: TextMeshPro's text and input field; typing is not modelled beyond setting text.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : MaskableGraphic
    {
        public string text;
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_InputField : Selectable, ISelectHandler, IDeselectHandler
    {
        [Serializable]
        public class SelectionEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        public SelectionEvent onSelect = new SelectionEvent();
        public SelectionEvent onDeselect = new SelectionEvent();
        public SubmitEvent onEndEdit = new SubmitEvent();
        public OnChangeEvent onValueChanged = new OnChangeEvent();

        string m_Text = "";

        // A new text runs the onValueChanged listeners.
        public string text
        {
            get { return m_Text; }
            set
            {
                string newText = value ?? "";
                if (m_Text == newText)
                {
                    return;
                }
                m_Text = newText;
                onValueChanged.Invoke(m_Text);
            }
        }

        public bool isFocused { get; private set; }

        // Focuses the field, selecting it first if it is not the selection.
        public void ActivateInputField()
        {
            if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject != gameObject)
            {
                EventSystem.current.SetSelectedGameObject(gameObject);
            }
            isFocused = true;
        }

        public void OnSelect(BaseEventData eventData)
        {
            isFocused = true;
            onSelect.Invoke(m_Text);
        }

        // Losing the selection ends the edit: onEndEdit, then onDeselect.
        public void OnDeselect(BaseEventData eventData)
        {
            if (isFocused)
            {
                isFocused = false;
                onEndEdit.Invoke(m_Text);
            }
            onDeselect.Invoke(m_Text);
        }
    }
}
