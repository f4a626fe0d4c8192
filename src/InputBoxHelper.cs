/*
 * Reports focus changes of the TMP input field on the same object to the input system singleton.
 * Ending an edit also reports a deselect.
 */
using TMPro;
using UnityEngine;

public class InputBoxHelper : MonoBehaviour
{
    private TMP_InputField inputField;

    void Awake()
    {
        inputField = GetComponent<TMP_InputField>();
        inputField.onSelect.AddListener(OnSelected);
        inputField.onDeselect.AddListener(OnDeselected);
        inputField.onEndEdit.AddListener(OnDeselected);
    }

    void OnSelected(string text)
    {
        ZInputSystem.Instance.OnInputBoxSelected();
    }

    void OnDeselected(string text)
    {
        ZInputSystem.Instance.OnInputBoxDeselected();
    }
}
