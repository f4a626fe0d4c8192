using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MainMenuMenuEntry : MonoBehaviour
{
    public enum EntryAction { None, Load, Input, Options, Cheat, Enhancement, About, Continue, Reset, Exit, Window,
        AudioCapture, AudioSample, TilePreview, LayerDepths, SceneConfig, TileEditor, MaterialEditor, Perspective }

    public MainMenuMenu attachedSubMenu;
    public Image image;
    public Sprite spriteA, spriteB;
    public TextMeshProUGUI text;
    public GameObject highlight;
    public EntryAction action;

    public void SetSelected(bool selected)
    {
        highlight.SetActive(selected);
    }

    public void OnClick()
    {
        MainMenuManager manager = MainMenuManager.Instance;
        manager.AudioButtonClick();
        if (attachedSubMenu != null)
        {
            manager.TurnOffSubMenu();
            manager.TurnOnSubMenu(this);
            return;
        }
        switch (action)
        {
            case EntryAction.Load:
                manager.loadDialog.SetActive(true);
                break;
            case EntryAction.Input:
                manager.inputDialog.SetActive(true);
                break;
            case EntryAction.Options:
                manager.optionsDialog.SetActive(true);
                break;
            case EntryAction.Cheat:
                manager.cheatDialog.SetActive(true);
                break;
            case EntryAction.Enhancement:
                manager.enhancementDialog.SetActive(true);
                break;
            case EntryAction.About:
                manager.aboutDialog.SetActive(true);
                break;
            case EntryAction.Continue:
                manager.OnPlay();
                break;
            case EntryAction.Reset:
                if (manager.gameRunning)
                    manager.ResetGame();
                break;
            case EntryAction.Exit:
                manager.OnExit();
                break;
            case EntryAction.Window:
                manager.OnWindow();
                break;
            case EntryAction.AudioCapture:
                manager.modUIManager.modAudioManager.ToggleAudioCapture();
                break;
            case EntryAction.AudioSample:
                manager.modUIManager.modAudioManager.OpenSampleEntry(this);
                break;
            case EntryAction.TilePreview:
                manager.modUIManager.OpenTilePreview();
                break;
            case EntryAction.LayerDepths:
                manager.modUIManager.zPositionOverlay.SetActive(true);
                break;
            case EntryAction.SceneConfig:
                manager.modUIManager.sceneConfig.SetActive(true);
                break;
            case EntryAction.TileEditor:
                manager.modUIManager.tileEditor.SetActive(true);
                break;
            case EntryAction.MaterialEditor:
                manager.modUIManager.materialEditor.EditMaterial(manager.modUIManager.GetEditScene().materials[0]);
                break;
            case EntryAction.Perspective:
                if (manager.gameRunning)
                {
                    manager.uiInterface.emuState = EmuUIInterface.EmuState.PerspectiveMod;
                    manager.ContinueGame();
                }
                break;
        }
    }
}
