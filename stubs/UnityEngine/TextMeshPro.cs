// Part of the stand-in for the Unity engine: TextMeshPro's text and input field; typing is not modelled beyond setting text.
using System;
using UnityEngine;
using UnityEngine.Events;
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

    // Typing, selection and focus are not modelled: the events never run.
    public class TMP_InputField : Selectable
    {
        [Serializable]
        public class SelectionEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        public SelectionEvent onSelect = new SelectionEvent();
        public SelectionEvent onDeselect = new SelectionEvent();
        public SubmitEvent onEndEdit = new SubmitEvent();

        string m_Text = "";

        public string text
        {
            get { return m_Text; }
            set { m_Text = value ?? ""; }
        }
    }
}
