/*
 * Shows the current ROM's numbered save slots and its named favorite states in two grids, and only
 * one grid has input focus at a time. Opening records the emulator state, switches it to
 * save-state selection, rebuilds both grids and hooks hover events that move focus; closing
 * destroys the widgets and restores the state. Accept on a slot makes it the current save slot,
 * while accept on a favorite asks first and then loads that file. Favorites are made by copying
 * the current slot's file under a typed name and can be deleted; each change rebuilds the grids.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.IO;
public class SaveStateSelectOverlay : MonoBehaviour
{
    private List<SaveStateSlotWidget> widgets = new List<SaveStateSlotWidget>();
    private List<SaveStateSlotWidget> widgetsLocked = new List<SaveStateSlotWidget>();
    public SaveStateSlotWidget widget;
    public SaveStateSlotWidget widgetLocked;
    public EmuUIInterface uiInterface;
    public TMP_InputField lockedInputField;
    public TextMeshProUGUI buttonName;
    public BasicOverlay enterFavoriteName;
    public GridScrollViewControls saveSlotControls;
    public GridScrollViewControls favoritesControls;
    private EmuUIInterface.EmuState lastState;
    private bool lockedWindowSelect = false;
    private bool nextRefresh = false;
	void Awake()
	{
        // The name dialog's accept goes straight to OnCopyToLockedAccept, which reads the typed
        // name from lockedInputField.
        enterFavoriteName.onAccept = OnCopyToLockedAccept;    
	}
	void OnEnable()
	{
        lockedWindowSelect = false;
        MainMenuManager.Instance.overlays.Add(gameObject);
        lastState = uiInterface.emuState;
        uiInterface.emuState = EmuUIInterface.EmuState.SaveStateSelect;
        RefreshSlots();
        // Handlers are added on every enable and removed in OnDisable, so each opening subscribes
        // only once.
        saveSlotControls.onHover += OnSaveChanged;
        favoritesControls.onHover += OnFavoritesChanged;
    }
    private void OnSaveChanged()
    {
        // Hovering a slot moves focus to the slot grid, but the grids are only switched in the
        // next Update through nextRefresh.
        lockedWindowSelect = false;
        nextRefresh = true;
    }
    private void OnFavoritesChanged()
    {
        lockedWindowSelect = true;
        nextRefresh = true;
    }
    private void RefreshSlots()
    {
        foreach (SaveStateSlotWidget widg in widgets)
        {
            Destroy(widg.gameObject);
        }
        foreach (SaveStateSlotWidget widg in widgetsLocked)
        {
            Destroy(widg.gameObject);
        }
        widgets = new List<SaveStateSlotWidget>();
        widgetsLocked = new List<SaveStateSlotWidget>();
        int idx = 0;
        bool foundSaveStates = true;
        buttonName.text = "Copy Slot " + uiInterface.gameSaveData.saveSlot.ToString() + " to Favorites.";
        string path = MainMenuManager.Instance.uiInterface.GetSaveDataPathForLoad(RomLoader.Instance.romInfo.filename);
        // Favorites are files named with the ROM name minus its extension, then a name, then the
        // bookmark-szst extension, in the same folder as regular slots. A missing folder leaves
        // the favorites list empty.
        string searchPattern = Path.GetFileNameWithoutExtension(RomLoader.Instance.romInfo.filename) + "*.bookmark-szst";
        string[] files = new string[0];
        if(Directory.Exists(path)) {
            files = Directory.GetFiles(path, searchPattern);
        }
        saveSlotControls.entries = new List<GridScrollViewControlEntry>();
        favoritesControls.entries = new List<GridScrollViewControlEntry>();
        widget.gameObject.SetActive(false);
        widgetLocked.gameObject.SetActive(false);
        // selectedSlot marks the current slot's widget and later becomes the slot grid's
        // selection.
        int selectedSlot = uiInterface.gameSaveData.saveSlot;
        // Slots are read from 0 upward, and the loop ends after the first empty slot, which is
        // shown as New Slot. With slots 0 to 2 filled this gives four widgets, the last being slot
        // 3.
        do
        {
            // A slot that cannot be read is skipped.
            try
            {
                (string, System.DateTime, Texture2D) saveData = uiInterface.GetSaveSlotData(idx.ToString());
                SaveStateSlotWidget wid = Instantiate(widget, widget.transform.parent);
                wid.gameObject.SetActive(true);
                if (string.IsNullOrEmpty(saveData.Item1))
                {
                    wid.Init(idx, "New Slot", null, selectedSlot == idx, false);
                    foundSaveStates = false;
                }
                else
                {
                    wid.Init(idx, idx.ToString() + " - " + saveData.Item2.ToShortDateString() + " " + saveData.Item2.ToShortTimeString(), saveData.Item3, selectedSlot == idx, false);
                }
                idx++;
                widgets.Add(wid);
                saveSlotControls.entries.Add(wid.scrollEntry);
            }
            catch
            {
                idx++;
            }
        } while (foundSaveStates);
        // Favorites are numbered from 0 again, separately from the slots.
        idx = 0;
        foreach (string file in files)
        {
            try
            {
                (string, System.DateTime, Texture2D) saveData = uiInterface.GetSaveSlotDataFilename(file);
                SaveStateSlotWidget wid = Instantiate(widgetLocked, widgetLocked.transform.parent);
                // The favorite name is the part between the ROM name's dot and the extension, e.g.
                // "game.boss.v2.bookmark-szst" gives "boss.v2".
                string name = Path.GetFileNameWithoutExtension(file).Substring(Path.GetFileNameWithoutExtension(RomLoader.Instance.romInfo.filename).Length + 1);
                wid.gameObject.SetActive(true);
                wid.Init(idx, name, saveData.Item3, false, true);
                widgetsLocked.Add(wid);
                favoritesControls.entries.Add(wid.scrollEntry);
                idx++;
            }
            catch
            {
            }
        }
        // Each rebuild resets selection and focus: the current save slot is selected and its grid
        // enabled, and the favorites grid starts at its first entry.
        saveSlotControls.OnSelected(selectedSlot);
        favoritesControls.OnSelected(0);
        saveSlotControls.SetEnabled(true);
        favoritesControls.SetEnabled(false);
    }
    public void OnClicked(int idx)
    {
        // Choosing a slot only stores it in gameSaveData.saveSlot and closes the overlay; no state
        // is loaded here.
        uiInterface.gameSaveData.saveSlot = idx;
        gameObject.SetActive(false);
        MainMenuManager.Instance.gameStateUI.SetGameUIString("State " + uiInterface.gameSaveData.saveSlot.ToString() + " Selected.");
    }
    public void OnClickedLocked(string lockedName)
    {
        MainMenuManager.Instance.ShowBasicDialogYesNo("Load State?", "Do you wish to load the save state " + lockedName + "?", LoadLocked);
        // pendingFavoriteName is set after the dialog opens, so LoadLocked relies on the answer coming
        // after this method returns.
        pendingFavoriteName = lockedName;
    }
    private string pendingFavoriteName;
    public void LoadLocked()
    {
        string path = MainMenuManager.Instance.uiInterface.GetSaveDataPathForLoad(RomLoader.Instance.romInfo.filename);
        // The file name is rebuilt from the ROM name and the favorite's label, the reverse of the
        // Substring in RefreshSlots; e.g. ROM game.sfc and name boss give game.boss.bookmark-szst.
        string name = Path.GetFileNameWithoutExtension(RomLoader.Instance.romInfo.filename) + "." + pendingFavoriteName + ".bookmark-szst";
        MainMenuManager.Instance.uiInterface.LoadStateFilename(path + "/" + name);
        gameObject.SetActive(false);
    }
    public void OnSelected(int idx)
    {
    }
    private void RefreshSelected()
    {
        saveSlotControls.SetEnabled(!lockedWindowSelect);
        favoritesControls.SetEnabled(lockedWindowSelect);
    }
	void OnDisable()
	{
        foreach (SaveStateSlotWidget widg in widgets)
        {
            Destroy(widg.gameObject);
        }
        foreach (SaveStateSlotWidget widg in widgetsLocked)
        {
            Destroy(widg.gameObject);
        }
        widgets = new List<SaveStateSlotWidget>();
        widgetsLocked = new List<SaveStateSlotWidget>();
        System.GC.Collect();
        uiInterface.emuState = lastState;
        MainMenuManager.Instance.overlays.Remove(gameObject);
        saveSlotControls.onHover -= OnSaveChanged;
        favoritesControls.onHover -= OnFavoritesChanged;
        // The cursor is hidden again only when a game is running.
        if (uiInterface.IsGameRunning())
        {
            Cursor.visible = false;
        }
    }
    public void CopyToLocked()
    {
        string path = MainMenuManager.Instance.uiInterface.GetSaveDataPathForLoad(RomLoader.Instance.romInfo.filename);
        // A favorite needs the current slot's file, named after the ROM, then .szst, then the slot
        // number; e.g. game.szst3 for slot 3.
        if(!File.Exists(path + "/" + Path.GetFileNameWithoutExtension(RomLoader.Instance.romInfo.filename) + ".szst" + uiInterface.gameSaveData.saveSlot.ToString()))
        {
            MainMenuManager.Instance.ShowBasicDialog("Error", "You'll need to save a state in the current slot first.");
            return;
        }
        enterFavoriteName.gameObject.SetActive(true);
    }
    public void OnCopyToLockedAccept()
    {
        if(!string.IsNullOrEmpty(lockedInputField.text))
        {
            string path = MainMenuManager.Instance.uiInterface.GetSaveDataPathForLoad(RomLoader.Instance.romInfo.filename);
            string newPath = path + "/" + Path.GetFileNameWithoutExtension(RomLoader.Instance.romInfo.filename) + "." + lockedInputField.text + ".bookmark-szst";
            string copyPath = path + "/" + Path.GetFileNameWithoutExtension(RomLoader.Instance.romInfo.filename) + ".szst" + uiInterface.gameSaveData.saveSlot.ToString();
            // An existing favorite is never overwritten, so the user has to enter another name.
            if (File.Exists(newPath))
            {
                MainMenuManager.Instance.ShowBasicDialog("Already Exists", "Favorite name already exists.");
                return;
            }
            // If the slot file is missing at this point, the accept does nothing and shows no
            // dialog.
            if (File.Exists(copyPath))
            {
                File.Copy(copyPath, newPath);
                RefreshSlots();
                return;
            }
        }
        else
        {
            MainMenuManager.Instance.ShowBasicDialog("Set Name", "Name entered for favorite save slot is blank.");
        }
    }
    public void DeleteFavorite()
    {
        if (widgetsLocked != null)
        {
            // The bounds check covers an empty favorites list, where _curEntry 0 has no widget.
            if (widgetsLocked.Count > favoritesControls._curEntry)
            {
                // The widget's label holds the favorite name cut from its file name, so
                // DeleteLocked can rebuild the exact file to delete.
                pendingFavoriteName = widgetsLocked[favoritesControls._curEntry].text.text;
                MainMenuManager.Instance.ShowBasicDialogYesNo("Delete Favorite", "Do you wish to delete the save state " + pendingFavoriteName + "?", DeleteLocked);
            }
        } 
    }
    public void DeleteLocked()
    {
        string path = MainMenuManager.Instance.uiInterface.GetSaveDataPathForLoad(RomLoader.Instance.romInfo.filename);
        File.Delete(path + "/" + Path.GetFileNameWithoutExtension(RomLoader.Instance.romInfo.filename) + "." + pendingFavoriteName + ".bookmark-szst");
        RefreshSlots();
    }
	void Update()
	{
        // Focus changes from hover events are applied here, one frame after the event.
        if (nextRefresh)
        {
            nextRefresh = false;
            RefreshSelected();
        }
        if (ZInputSystem.Instance.EscapePressed())
        {
            gameObject.SetActive(false);
            return;
        }
        // L and R both just toggle focus between the two grids, and each returns so that frame
        // takes no further input.
        if (ZInputSystem.Instance.LButtonPressedUI())
        {
            lockedWindowSelect = !lockedWindowSelect;
            RefreshSelected();
            return;
        }
        if (ZInputSystem.Instance.RButtonPressedUI())
        {
            lockedWindowSelect = !lockedWindowSelect;
            RefreshSelected();
            return;
        }
        if (ZInputSystem.Instance.AcceptPressedUI())
        {
            // Accept acts on whichever grid has focus; for favorites it passes the label text as
            // the name.
            if(lockedWindowSelect)
            {
                if (widgetsLocked.Count > favoritesControls._curEntry)
                {
                    OnClickedLocked(widgetsLocked[favoritesControls._curEntry].text.text);
                }
            }
            else
            {
                OnClicked(saveSlotControls._curEntry);
            }
        }
	}
}
