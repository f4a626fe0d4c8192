/*
 * Generic message dialog with up to two buttons. While active it is listed in MainMenuManager's
 * overlays. Escape closes it without calling onAccept, and Accept, from input or the button,
 * closes it and runs the optional onAccept callback.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class BasicOverlay : MonoBehaviour
{
    public TextMeshProUGUI title;
    public TextMeshProUGUI body;
    public TextMeshProUGUI button1Text;
    public TextMeshProUGUI button2Text;
    public GameObject button2;
    public OnAcceptDelegate onAccept;
    public delegate void OnAcceptDelegate();

    void OnEnable()
    {
        if (MainMenuManager.Instance != null)
        {
            MainMenuManager.Instance.AudioOpenOverlay();
        }
        // Not guarded like the sound call above: with no Instance this line throws.
        MainMenuManager.Instance.overlays.Add(gameObject);
    }
    void OnDisable()
    {
        MainMenuManager.Instance.overlays.Remove(gameObject);
    }
    
    /// <summary>
    /// The input path hides the dialog before running the callback, while OnAccept runs the
    /// callback first.
    /// </summary>
    private void Update()
    {
        if (ZInputSystem.Instance.EscapePressed(false))
        {
            gameObject.SetActive(false);
        }
        if (ZInputSystem.Instance.AcceptPressedUI())
        {
            gameObject.SetActive(false);
            if (onAccept != null)
            {
                onAccept();
            }
        }
    }

    public void OnClose()
    {
        gameObject.SetActive(false);
    }

    public void OnAccept()
    {
        if (onAccept != null)
        {
            onAccept();
        }
        gameObject.SetActive(false);
    }
}
