/*
 * An item of a menu or sub-menu: selection shows its highlight, and a click either opens its
 * attached sub-menu or carries out its action through MainMenuManager. Most actions open a dialog
 * or overlay; others continue, reset or exit the game, toggle a favourite cheat, load a recent
 * file or start a tool of the mod UI. Actions that need a running game do nothing without one.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MainMenuMenuEntry : MonoBehaviour
{
    public enum EntryAction { None, Load, Input, Options, Cheat, Enhancement, About, Continue, Reset, Exit, Window, CheatFavorite, Recent, GameOptions,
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
        // An attached sub-menu takes precedence over the action: the open sub-menu is closed first
        // and this entry's is opened, so the action of such an entry is never used.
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
            case EntryAction.CheatFavorite:
                // The n-th favourite entry is the n-th favourite cheat, as CheatCodeRefresh lists them.
                int favorite = System.Array.IndexOf(manager.cheatCodeEntries, this);
                foreach (EmuUIInterface.CheatCode cheatCode in manager.uiInterface.cheatCodes)
                {
                    // favorite counts down on each favourite cheat and the cheat where it reaches
                    // zero is toggled, e.g. index 2 skips two favourites and toggles the third; an
                    // entry not in cheatCodeEntries gives -1 and toggles nothing. The change is
                    // shown and saved at once.
                    if (cheatCode.favorite && favorite-- == 0)
                    {
                        cheatCode.enabled = !cheatCode.enabled;
                        manager.CheatCodeRefresh();
                        manager.uiInterface.SaveCheatCodes();
                        break;
                    }
                }
                break;
            case EntryAction.Recent:
                // The n-th recent entry is the n-th place of the recent files, as RecentRefresh shows them.
                int place = 0;
                foreach (MainMenuMenuEntry entry in manager.recentMenu.entries)
                {
                    if (entry == this)
                        break;
                    // Only entries with the Recent action count, so other items before this one do
                    // not shift the place; e.g. one non-Recent entry followed by two Recent ones
                    // puts the second Recent one at place 1.
                    if (entry.action == EntryAction.Recent)
                        place++;
                }
                // A place past the end of the list, or one holding an empty path, loads nothing.
                if (place < manager.mainMenuSettings.lastLoadedFiles.Count && !string.IsNullOrEmpty(manager.mainMenuSettings.lastLoadedFiles[place]))
                {
                    manager.LoadGame(manager.mainMenuSettings.lastLoadedFiles[place]);
                }
                break;
            case EntryAction.GameOptions:
                if (manager.gameRunning)
                    manager.gameSpecificDialog.SetActive(true);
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
                // Opens the material editor on the first material of the scene GetEditScene picks:
                // the detected scene, or else the global scene.
                manager.modUIManager.materialEditor.EditMaterial(manager.modUIManager.GetEditScene().materials[0]);
                break;
            case EntryAction.Perspective:
                if (manager.gameRunning)
                {
                    // The emulator state is switched to PerspectiveMod before ContinueGame, so the
                    // state is already set when the game is continued.
                    manager.uiInterface.emuState = EmuUIInterface.EmuState.PerspectiveMod;
                    manager.ContinueGame();
                }
                break;
        }
    }
}
