/*
 * Runs a file browser overlay for choosing a ROM or, when isGenericOpen is set, any file, which is
 * then handed to onAccept. Opening it restores the last folder from the menu settings. Each
 * navigation records the folder in a back/forward history, and RefreshFolders rebuilds two lists
 * from cloned template entries: a folder pane of parent, subfolders, shortcuts and drives, and a
 * file pane of matching files. Update moves a highlight through whichever pane _driveSelected
 * picks, scrolls it into view and checks visible files for enhancements as they appear. Loading
 * reads the start of the ROM to find its coprocessor type and asks before starting any unsupported
 * one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

public class LoadGameOverlay : MonoBehaviour {
    public LoadGameEntry driveEntry;
    public LoadGameEntry loadEntry;
    public TextMeshProUGUI curPath;
    public TextMeshProUGUI error;
    public TMP_InputField searchField;
    public TMP_InputField loadField;
    public MainMenuEntry forwardEntry;
    public MainMenuEntry backEntry;
    public GameObject enhancementOptions;
    public GameObject lastSaveStateOptions;
    public RawImage saveStateImage;
    public TextMeshProUGUI gameTitle;
    public TextMeshProUGUI gameInfo;
    public TextMeshProUGUI playInfo;
    public RectTransform viewPort;
    public RectTransform viewPortDrive;
    public Transform driveContent;
    public Transform filesContent;
    /// <summary>
    /// Receives the chosen path when isGenericOpen is set. LoadFile and LoadGame invoke it instead
    /// of starting a game, so it must be assigned before such an open.
    /// </summary>
    public delegate void OnAccepted(string filename);
    public OnAccepted onAccept { get; set; }
    /// <summary>
    /// When true, files of any size are listed, game info and enhancement checks are skipped, and
    /// accepting hands the path to onAccept.
    /// </summary>
    public bool isGenericOpen;

    public RomLoader romLoader;

    /// <summary>
    /// When true, folders ending in .data.szsnes appear in the folder pane; otherwise
    /// RefreshFolders hides them.
    /// </summary>
    public bool dontHideFolders;

    //mobile only
    public GameObject loadOnTap;
    public Toggle loadOnTapToggle;

    /// <summary>
    /// Replaces the built-in extension list in HasListedExtension when non-empty. Entries are
    /// compared against the lower-cased file name, so they only match when written in lower case.
    /// </summary>
    public string[] customExtensions { get; set; }

    /// <summary>
    /// The folder currently listed; each refresh also writes it back to the settings' loadPath.
    /// </summary>
    string _curPath = string.Empty;
    /// <summary>
    /// _curEntry indexes loadGameEntries and _curDirEntry indexes loadDriveEntries; both return to
    /// 0 on every refresh.
    /// </summary>
    int _curEntry = 0;
    int _curDirEntry = 0;
    /// <summary>
    /// Position of _curPath within _folderHistory.
    /// </summary>
    int _folderIdx = 0;

    List<LoadGameEntry> loadGameEntries = new List<LoadGameEntry>();
    List<LoadGameEntry> loadDriveEntries = new List<LoadGameEntry>();
    List<string> _folderHistory = new List<string>();

    /// <summary>
    /// Chooses which pane the highlight and Accept act on: true for the folder pane, false for the
    /// file pane.
    /// </summary>
    bool _driveSelected = false;

    /// <summary>
    /// Arguments kept for OnAcceptLoad while the unsupported-coprocessor dialog is open.
    /// </summary>
    bool loadDialogLoadLastState;
    string loadDialogFileName;

    /// <summary>
    /// Set when the manual path field ends editing; it makes the next Update return early once.
    /// </summary>
    bool _manualLoaded;

    /// <summary>
    /// Caches, per full path, whether a file has an enhancement. Update fills it as files come into
    /// view, and it survives refreshes, so revisiting a folder reuses earlier results.
    /// </summary>
    Dictionary<string, bool> enhancementCheck = new Dictionary<string, bool>();

    string lastLoadForDoubleTap;
    /// <summary>
    /// Hides the templates, which are only ever cloned. Then resumes at the saved load path, or at
    /// Application.dataPath when none is saved, and registers with the menu's overlay list, which
    /// OnDisable undoes.
    /// </summary>
    void OnEnable() {
        lastLoadForDoubleTap = null;
        MainMenuManager.Instance.AudioOpenOverlay();
        loadEntry.gameObject.SetActive(false);
        if(loadOnTapToggle != null) {
            loadOnTapToggle.gameObject.SetActive(false);
        }
        driveEntry.gameObject.SetActive(false);

        _curPath = MainMenuManager.Instance.mainMenuSettings.loadPath;
        if(string.IsNullOrEmpty(_curPath)) {
            _curPath = Application.dataPath;
        }
        AddFolderHistory();
        RefreshFolders();

        MainMenuManager.Instance.overlays.Add(this.gameObject);
    }

    void OnDisable() {
        MainMenuManager.Instance.overlays.Remove(this.gameObject);
    }


    /// <summary>
    /// Builds world rectangles from corner 0 (bottom-left) and corner 2 (top-right) and tests them
    /// for overlap. Update uses this to limit enhancement checks to entries inside the file
    /// viewport.
    /// </summary>
    bool RectOverlaps(RectTransform a, RectTransform b) {
        Vector3[] aWorldCorners = new Vector3[4];
        Vector3[] bWorldCorners = new Vector3[4];

        a.GetWorldCorners(aWorldCorners);
        b.GetWorldCorners(bWorldCorners);
        Rect aWorldRect = new Rect(aWorldCorners[0].x, aWorldCorners[0].y, aWorldCorners[2].x - aWorldCorners[0].x, aWorldCorners[2].y - aWorldCorners[0].y);
        Rect bWorldRect = new Rect(bWorldCorners[0].x, bWorldCorners[0].y, bWorldCorners[2].x - bWorldCorners[0].x, bWorldCorners[2].y - bWorldCorners[0].y);
        return aWorldRect.Overlaps(bWorldRect);
    }
    /// <summary>
    /// Rebuilds both panes for _curPath. Old entries are destroyed first and the highlight returns
    /// to the top. The folder pane numbers its parts with one running index in this order: '..'
    /// when a parent exists, subfolders, the Downloads, My Documents and Desktop shortcuts, then
    /// drives. The file pane numbers from 0 again. Init receives these indices so selection
    /// callbacks can refer back to them.
    /// </summary>
    void RefreshFolders() {
        searchField.text = "";
        loadField.text = "";
        error.text = "";
        _curEntry = 0;
        _curDirEntry = 0;
        curPath.text = _curPath;
        // Saving the path here means the next opening of the overlay starts in this folder.
        MainMenuManager.Instance.mainMenuSettings.loadPath = _curPath;

        // Forward is disabled at the last history entry and back at the first.
        forwardEntry.SetDisableState(_folderIdx >= _folderHistory.Count - 1);
        backEntry.SetDisableState(_folderIdx <= 0);

        foreach (LoadGameEntry entry in loadGameEntries) {
            Destroy(entry.gameObject);
        }
        loadGameEntries = new List<LoadGameEntry>();

        foreach (LoadGameEntry entry in loadDriveEntries) {
            Destroy(entry.gameObject);
        }
        loadDriveEntries = new List<LoadGameEntry>();

        int idx = 0;
        // A folder that is gone, not readable or on a drive that is not ready lists nothing and
        // shows why; the shortcuts and drives below still lead elsewhere.
        string[] folders = new string[0];
        try {
            folders = Directory.GetDirectories(_curPath);
        } catch (Exception e) {
            error.text = "Error: " + e.Message;
        }
        // At a root, GetDirectoryName returns null, so no '..' entry is made. When it is made it
        // gets index 0, which matches idx because idx starts at 0.
        if(!string.IsNullOrEmpty(Path.GetDirectoryName(_curPath))) {
            LoadGameEntry newEntry = Instantiate(driveEntry, driveEntry.transform.parent);
            newEntry.Init(this, 0, "..", false, true, false, Color.white, "");
            newEntry.SetSelected(idx == _curDirEntry && _driveSelected);

            newEntry.gameObject.SetActive(true);
            loadDriveEntries.Add(newEntry);
            idx++;
        }
        for (int i = 0; i < folders.Length; i++) {
            // Hidden folders are skipped without using up an index, so indices stay contiguous.
            if (folders[i].EndsWith(".data.szsnes") && !dontHideFolders) {
                //don't show
            } else {
                LoadGameEntry newEntry = Instantiate(driveEntry, driveEntry.transform.parent);
                newEntry.Init(this, idx, folders[i], false, true, false, Color.white, "");
                newEntry.SetSelected(idx == _curDirEntry && _driveSelected);

                newEntry.gameObject.SetActive(true);
                loadDriveEntries.Add(newEntry);
                idx++;
            }
        }

        Color shortcutColor = new Color(0.85f, 0.85f, 1f);
        string downloadsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
        AddNewDirPath("[Downloads]", downloadsPath, ref idx, shortcutColor);

        string docPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        AddNewDirPath("[My Documents]", docPath, ref idx, shortcutColor);

        string deskPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
        AddNewDirPath("[Desktop]", deskPath, ref idx, shortcutColor);

        // A failure to list drives is only logged; the entries already built stay in place.
        try {
            DriveInfo[] allDrives = DriveInfo.GetDrives();

            foreach (DriveInfo d in allDrives) {
                LoadGameEntry newEntry = Instantiate(driveEntry, driveEntry.transform.parent);
                newEntry.Init(this, idx, d.Name, false, true, true, new Color(1f, 0.85f, 0.85f), "");
                newEntry.SetSelected(idx == _curDirEntry && _driveSelected);

                newEntry.gameObject.SetActive(true);
                loadDriveEntries.Add(newEntry);
                idx++;
            }
        } catch (Exception e) {
            Debug.LogWarning("Could not access drives: " + e.Message);
        }
        
        // File pane indices start over from 0, independent of the folder pane.
        idx = 0;
        string[] files = new string[0];
        try {
            files = Directory.GetFiles(_curPath);
        } catch (Exception e) {
            error.text = "Error: " + e.Message;
        }
        for (int i = 0; i < files.Length; i++) {
            if (HasListedExtension(files[i])) {
                // Files of 16,777,216 bytes (16 MiB) or more are left out unless isGenericOpen is
                // set; a file of exactly that size is also excluded.
                if (new FileInfo(files[i]).Length < 16777216 || isGenericOpen)  {
                    LoadGameEntry newEntry = Instantiate(loadEntry, loadEntry.transform.parent);

                    bool hasEnhancement = false;
                    // A cached enhancement result is used when one exists; files not yet checked
                    // show none until Update checks them.
                    if (enhancementCheck.ContainsKey(files[i])) {
                        hasEnhancement = enhancementCheck[files[i]];
                    }

                    newEntry.Init(this, idx, files[i], hasEnhancement, false, false, Color.white, "");
                    newEntry.SetSelected(idx == _curEntry && !_driveSelected);

                    newEntry.gameObject.SetActive(true);
                    loadGameEntries.Add(newEntry);
                    idx++;
                }
            }
        }
        // After a refresh _curEntry is 0, so the first listed file's info is shown, or the panel
        // is cleared when no file matched.
        if (!isGenericOpen) {
            if (idx > 0) {
                RefreshGameInfo(loadGameEntries[_curEntry].GetFilenameWithPath());
            } else {
                ClearGameInfo();
            }
        }
        
    }

    /// <summary>
    /// Appends a labelled shortcut entry to the folder pane at curIdx and advances the caller's
    /// running index by ref, so the drive entries that follow continue the numbering.
    /// </summary>
    void AddNewDirPath(string displayName, string path, ref int curIdx, Color displayColor){
        // A shortcut to a folder absent here (no Downloads folder, or "" for a special folder) is left out.
        if (!Directory.Exists(path)) {
            return;
        }
        LoadGameEntry newEntry = Instantiate(driveEntry, driveEntry.transform.parent);
        newEntry.Init(this, curIdx, path, false, true, true, displayColor, displayName);
        newEntry.SetSelected(curIdx == _curDirEntry && _driveSelected);

        newEntry.gameObject.SetActive(true);
        loadDriveEntries.Add(newEntry);
        curIdx++;
    }

    /// <summary>
    /// Returns up to 65,536 bytes of ROM data for header inspection. A 512-byte prefix is skipped
    /// when the length modulo 65,536 is exactly 512: a 1,049,088-byte file gives 1,049,088 &amp;
    /// 0xFFFF = 512, so reading starts at offset 512. For a .zip, the first entry with a ROM
    /// extension is read the same way, and an archive with no such entry returns null.
    /// </summary>
    byte[] GetFirst64K(string fileName) {
        byte[] data;
        if (fileName.ToLower().EndsWith(".zip")) {
            using (ZipArchive archive = ZipFile.OpenRead(fileName)) {
                foreach (ZipArchiveEntry entry in archive.Entries) {
                    if (entry.FullName.ToLower().EndsWith(".smc") || entry.FullName.ToLower().EndsWith(".sfc") || entry.FullName.ToLower().EndsWith(".swc") || entry.FullName.ToLower().EndsWith(".ufo")) {
                        using (Stream stream = entry.Open()) {
                            using (BinaryReader reader = new BinaryReader(stream)) {
                                // ReadBytes returns fewer bytes at the end of the stream, so a
                                // short entry yields a short array; this branch enforces no
                                // minimum size.
                                if ((entry.Length & 0xFFFF) == 512) {
                                    reader.ReadBytes(512);
                                    data = reader.ReadBytes(65536);
                                } else {
                                    data = reader.ReadBytes(65536);
                                }
                            }
                        }
                        return data;
                    }
                }
            }
        } else {
            FileInfo fi = new FileInfo(fileName);
            using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read)) {
                if ((fi.Length & 0xFFFF) == 512) {
                    stream.Seek(512, SeekOrigin.Begin);
                }
                byte[] buf = new byte[65536];
                int read = stream.Read(buf, 0, 65536);
                // A plain file that yields fewer than 32,768 bytes returns null.
                if (read < 32768)
                    return null;
                return buf;
            }
        }
        return null;
    }

    /// <summary>
    /// Fills the info panel for one file: title and info come from the header bytes, while stats
    /// and the save-state thumbnail come from the path. It clears first so nothing from the
    /// previously highlighted file lingers, and it shows the save-state panel only when an image
    /// exists.
    /// </summary>
    void RefreshGameInfo(string fileName) {
        if (isGenericOpen) {
            return;
        }

        ClearGameInfo();

        if (!string.IsNullOrEmpty(fileName) && File.Exists(fileName)) {
            byte[] data = GetFirst64K(fileName);
            gameTitle.text = MainMenuManager.Instance.uiInterface.GetGameTitle(data);
            gameInfo.text = MainMenuManager.Instance.uiInterface.GetGameInfo(data);
            playInfo.text = MainMenuManager.Instance.uiInterface.GetGameStats(fileName);
            
            Texture tex = MainMenuManager.Instance.uiInterface.GetLoadImage(fileName);
            if (tex != null) {
                lastSaveStateOptions.gameObject.SetActive(true);
                saveStateImage.texture = tex;
            }
        }
        
    }

    /// <summary>
    /// Also used on its own when the folder has no listed files.
    /// </summary>
    void ClearGameInfo() {
        enhancementOptions.gameObject.SetActive(false);
        lastSaveStateOptions.gameObject.SetActive(false);
        gameInfo.text = "";
        playInfo.text = "";
        gameTitle.text = "";
    }

    /// <summary>
    /// Matches on the end of the lower-cased name. '.zip' counts as a match here; GetFirst64K later
    /// looks inside the archive.
    /// </summary>
    bool HasListedExtension(string fname) {
        string[] extensions = new string[] { ".smc", ".sfc", ".swc", ".zip", ".ufo" };
        if(customExtensions != null && customExtensions.Length > 0) {
            extensions = customExtensions;
        }

        fname = fname.ToLower();
        for (int i = 0; i < extensions.Length; i++) {
            Debug.Log(fname + " " + fname.EndsWith(extensions[i]) + " " + extensions[i]);
            if (fname.EndsWith(extensions[i])) {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Works like browser history: entries after the current position are dropped before appending.
    /// With history [A, B, C] at index 1 (B), visiting D gives [A, B, D] at index 2.
    /// </summary>
    void AddFolderHistory() {
        if(_folderIdx < _folderHistory.Count - 1) {
            _folderHistory.RemoveRange(_folderIdx + 1, _folderHistory.Count - (_folderIdx + 1));
        }

        _folderHistory.Add(_curPath);
        _folderIdx = _folderHistory.Count - 1;
    }

    /// <summary>
    /// Does nothing at a root, where there is no parent directory.
    /// </summary>
    public void DirectoryUp() {
        string newDir = Path.GetDirectoryName(_curPath);
        if(!string.IsNullOrEmpty(newDir)) {
            _curPath = newDir;

            AddFolderHistory();
            RefreshFolders();
        }
    }

    /// <summary>
    /// Back and forward only move within the history and re-list the folder; they never add
    /// entries.
    /// </summary>
    public void DirectoryBack() {
        if(_folderIdx <= 0) {
            return;
        }
        _folderIdx--;
        _curPath = _folderHistory[_folderIdx];
        RefreshFolders();
    }

    public void DirectoryForward() {
        if (_folderIdx >= _folderHistory.Count - 1) {
            return;
        }
        _folderIdx++;
        _curPath = _folderHistory[_folderIdx];
        RefreshFolders();
    }

    public void DirectoryRefresh() {
        RefreshFolders();
    }

    /// <summary>
    /// Loads only when the edit ended with Return or keypad Enter, not when focus merely left the
    /// field. Either way, the next Update is skipped.
    /// </summary>
    public void OnEndEditManualFile() {
        _manualLoaded = true;

        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)) {
            LoadManualFile();
        }
    }

    /// <summary>
    /// Reads the typed text in this order: an existing folder is opened; text with a colon, or
    /// starting with a slash or backslash, is loaded as an absolute path; other text is joined to
    /// the current folder; empty text loads the highlighted file.
    /// </summary>
    public void LoadManualFile() {
        if (Directory.Exists(loadField.text)) {
            _curPath = loadField.text;
            AddFolderHistory();
            RefreshFolders();
            return;
        }

        if (loadField.text.Contains(":") || loadField.text.StartsWith("/") || loadField.text.StartsWith("\\")) {
            LoadFile(loadField.text);
            return;
        }

        if (!string.IsNullOrEmpty(loadField.text)) {
            LoadFile(Path.Combine(_curPath, loadField.text));
            return;
        }

        // Empty input loads the highlighted file entry, if the folder lists any.
        if (loadGameEntries.Count > 0) {
            LoadFile(loadGameEntries[_curEntry].GetFilenameWithPath());
        }
    }

    /// <summary>
    /// Existing files go to onAccept in generic mode, or are checked for a coprocessor before
    /// starting. The overlay closes in every file case, including while the confirmation dialog is
    /// shown. A folder path navigates instead, and anything else shows an error.
    /// </summary>
    void LoadFile(string fileName, bool loadLastState = false) {
        if (string.IsNullOrEmpty(fileName)) {
            error.text = "";
            return;
        }
        Debug.Log("LOAD " + fileName);
        if (File.Exists(fileName)) {
            if (isGenericOpen)  {
                onAccept(fileName);
            } else {
                byte[] dat = GetFirst64K(fileName);
                // The header base passed to GetROMType is 0x8000 when IsHiROM reports true,
                // otherwise 0.
                int at = romLoader.IsHiROM(dat) ? 0x8000 : 0;
                var romType = romLoader.GetROMType(dat, at);

                // The arguments are stored because the dialog answers later through OnAcceptLoad,
                // which takes none.
                if(IsUnsupported(romType.Item2)) {
                    loadDialogFileName = fileName;
                    loadDialogLoadLastState = loadLastState;
                    MainMenuManager.Instance.ShowBasicDialogYesNo("Unsupported", romType.Item2.ToString() + " is currently not supported in this version. Stay tuned for future releases as we implemented more features. Still want to load this?", OnAcceptLoad);
                } else {
                    MainMenuManager.Instance.LoadGame(fileName, loadLastState);
                }
            }
            this.gameObject.SetActive(false);
        } else if (Directory.Exists(fileName)) {
            ChangeFolder(fileName);
        } else {
            error.text = "Error: Cannot find " + fileName;
        }

    }

    /// <summary>
    /// Runs when the unsupported dialog is confirmed, using the file name and save-state flag
    /// stored before the dialog opened.
    /// </summary>
    void OnAcceptLoad() {
        MainMenuManager.Instance.LoadGame(loadDialogFileName, loadDialogLoadLastState);
    }

    /// <summary>
    /// Loads the highlighted file and asks the menu to resume its last save state. It indexes
    /// loadGameEntries directly, so it relies on the file pane being non-empty.
    /// </summary>
    public void LoadLastState() {
        LoadFile(loadGameEntries[_curEntry].GetFilenameWithPath(), true);
    }

    /// <summary>
    /// Selection callback for file entries by index. It moves the highlight to the file pane,
    /// clears the folder highlights and refreshes the info panel.
    /// </summary>
    public void OnSelected(int idx) {
        _curEntry = idx;
        _driveSelected = false;

        for (int i = 0; i < loadDriveEntries.Count; i++) {
            loadDriveEntries[i].SetSelected(false);
        }

        for (int i = 0; i < loadGameEntries.Count; i++) {
            loadGameEntries[i].SetSelected(i == idx);
        }

        RefreshGameInfo(loadGameEntries[_curEntry].GetFilenameWithPath());
    }

    /// <summary>
    /// Folder-pane counterpart of OnSelected; it only moves the highlight and does not navigate.
    /// </summary>
    public void OnDirSelected(int idx) {
        _curDirEntry = idx;
        _driveSelected = true;
        for (int i = 0; i < loadGameEntries.Count; i++) {
            loadGameEntries[i].SetSelected(false);
        }

        for (int i = 0; i < loadDriveEntries.Count; i++) {
            loadDriveEntries[i].SetSelected(i == idx);
        }

    }

    /// <summary>
    /// The '..' entry's path is the literal string '..', which is sent to DirectoryUp instead of
    /// being used as a folder name.
    /// </summary>
    public void ChangeFolder(string path) {
        if(path == "..") {
            DirectoryUp();
            return;
        }

        _curPath = path;
        AddFolderHistory();
        RefreshFolders();
    }

    /// <summary>
    /// Starts a game from an entry without LoadFile's existence and folder checks, and never
    /// resumes a save state. In generic mode it hands onAccept the highlighted entry's path.
    /// </summary>
    public void LoadGame(string path, bool fromEntry) {
        if (isGenericOpen) {
            onAccept(loadGameEntries[_curEntry].GetFilenameWithPath());
            this.gameObject.SetActive(false);
            return;
        }

        var dat = GetFirst64K(path);
        // Same header probe as LoadFile: the HiROM check picks the header base before the
        // coprocessor type is read.
        int at = romLoader.IsHiROM(dat) ? 0x8000 : 0;
        var romType = romLoader.GetROMType(dat, at);
        
        if(IsUnsupported(romType.Item2)) {
            loadDialogFileName = path;
            loadDialogLoadLastState = false;
            MainMenuManager.Instance.ShowBasicDialogYesNo("Unsupported", romType.Item2.ToString() + " is currently not supported in this version. Stay tuned for future releases as we implemented more features. Still want to load this?", OnAcceptLoad);
        } else {
            MainMenuManager.Instance.LoadGame(path, false);
        }

        this.gameObject.SetActive(false);
    }

    /// <summary>
    /// Only NONE counts as supported; any other coprocessor value brings up the confirmation
    /// dialog.
    /// </summary>
    bool IsUnsupported(RomLoader.COProcessorType type) {
        switch (type) {
            case RomLoader.COProcessorType.NONE:
                return false;
        }
        return true;
    }

    /// <summary>
    /// Filters the file pane by case-insensitive substring of the file name, only toggling
    /// visibility; indices and the highlight stay as they are. Empty or whitespace-only text shows
    /// every entry.
    /// </summary>
    public void UpdateQuickSearch() {
        string text = searchField.text.ToLower().Trim();

        if (string.IsNullOrEmpty(text)) {
            foreach (LoadGameEntry entry in loadGameEntries) {
                entry.gameObject.SetActive(true);
            }
        } else {
            foreach (LoadGameEntry entry in loadGameEntries) {
                string name = entry.GetFilename().ToLower();
                entry.gameObject.SetActive(name.Contains(text));
            }
        }
    }
    public void UpdateLoadText() {
        
    }

    /// <summary>
    /// Redraws highlights from _curEntry, _curDirEntry and _driveSelected, so only the active pane
    /// shows one.
    /// </summary>
    void UpdateSelectedEntry() {
        for (int i = 0; i < loadGameEntries.Count; i++) {
            loadGameEntries[i].SetSelected(i == _curEntry && !_driveSelected);
        }

        for (int i = 0; i < loadDriveEntries.Count; i++) {
            loadDriveEntries[i].SetSelected(i == _curDirEntry && _driveSelected);
        }
    }

    /// <summary>
    /// Compares only the vertical extent in world space; horizontal position is ignored.
    /// </summary>
    bool RectContainsAnother(RectTransform rct, RectTransform smallRect) {
        Rect parentRect = GetWorldRect(rct);
        Rect childRect = GetWorldRect(smallRect);

        return parentRect.yMin <= childRect.yMin && parentRect.yMax >= childRect.yMax;
    }

    Rect GetWorldRect(RectTransform rectTransform) {
        Vector3[] corners = new Vector3[4];
        rectTransform.GetWorldCorners(corners);
        return new Rect(corners[0].x, corners[0].y, corners[2].x - corners[0].x, corners[2].y - corners[0].y);
    }

    /// <summary>
    /// Takes the local rect centre, which depends on the pivot, and transforms it to world space.
    /// </summary>
    Vector3 GetRectTransformCenterWorldPoint(RectTransform rectTransform) {
        Vector3 center = rectTransform.rect.center;
        return rectTransform.TransformPoint(center);
    }

    /// <summary>
    /// Nudges the list content 10 world units per step until the selected entry lies vertically
    /// inside the viewport. If the viewport's centre is above the entry, the content moves up;
    /// otherwise it moves down. The loop stops after 10,000 steps, which caps the movement at
    /// 100,000 units.
    /// </summary>
    void CheckScrolling(RectTransform rct, RectTransform smallRect, Transform content) {
        int maxCount = 10000;
        while (!RectContainsAnother(rct, smallRect) && maxCount > 0) {
            if(GetRectTransformCenterWorldPoint(rct).y > GetRectTransformCenterWorldPoint(smallRect).y) {
                content.transform.position += new Vector3(0f, 10f, 0f);
            } else {
                content.transform.position -= new Vector3(0f, 10f, 0f);
            }
            maxCount--;
        }
    }

    /// <summary>
    /// Saves the mobile tap-to-load toggle into the menu settings.
    /// </summary>
    public void OnLoadTapToggle() {
        MainMenuManager.Instance.mainMenuSettings.allowLoadFromTap = loadOnTapToggle.isOn;
    }

    // Update is called once per frame
    void Update() {
        // Skipping this frame keeps the key that ended manual editing from also being handled
        // below as escape, navigation or accept.
        if (_manualLoaded) {
            _manualLoaded = false;
            return;
        }

        if (ZInputSystem.Instance.EscapePressed()) {
            this.gameObject.SetActive(false);
            return;
        }
        // Either horizontal direction swaps panes; each pane keeps its stored index.
        if (ZInputSystem.Instance.LeftPressedUI() || ZInputSystem.Instance.RightPressedUI()) {
            _driveSelected = !_driveSelected;
            UpdateSelectedEntry();
        }

        // Up and down move by one, L and R by nine, and all of them clamp to the list bounds, so L
        // at index 4 goes to 0. Moves in the file pane also refresh the info panel.
        if (ZInputSystem.Instance.UpPressedUI()) {
            if (_driveSelected) {
                if (loadDriveEntries.Count > 0) {
                    _curDirEntry = Mathf.Max(0, _curDirEntry - 1);
                    CheckScrolling(viewPortDrive, loadDriveEntries[_curDirEntry].rect, driveContent);
                }
            } else {
                if (loadGameEntries.Count > 0) {
                    _curEntry = Mathf.Max(0, _curEntry - 1);
                    RefreshGameInfo(loadGameEntries[_curEntry].GetFilenameWithPath());
                    CheckScrolling(viewPort, loadGameEntries[_curEntry].rect, filesContent);
                }
            }
            UpdateSelectedEntry();
        }
        if (ZInputSystem.Instance.DownPressedUI()) {
            if (_driveSelected) {
                if (loadDriveEntries.Count > 0) {
                    _curDirEntry = Mathf.Min(_curDirEntry + 1, loadDriveEntries.Count - 1);
                    CheckScrolling(viewPortDrive, loadDriveEntries[_curDirEntry].rect, driveContent);
                }
            } else {
                if (loadGameEntries.Count > 0) {
                    _curEntry = Mathf.Min(_curEntry + 1, loadGameEntries.Count - 1);
                    RefreshGameInfo(loadGameEntries[_curEntry].GetFilenameWithPath());
                    CheckScrolling(viewPort, loadGameEntries[_curEntry].rect, filesContent);
                }
            }
            UpdateSelectedEntry();
        }

        if (ZInputSystem.Instance.LButtonPressedUI()) {
            if (_driveSelected) {
                if (loadDriveEntries.Count > 0) {
                    _curDirEntry = Mathf.Max(0, _curDirEntry - 9);
                    CheckScrolling(viewPortDrive, loadDriveEntries[_curDirEntry].rect, driveContent);
                }
            } else {
                if (loadGameEntries.Count > 0) {
                    _curEntry = Mathf.Max(0, _curEntry - 9);
                    RefreshGameInfo(loadGameEntries[_curEntry].GetFilenameWithPath());
                    CheckScrolling(viewPort, loadGameEntries[_curEntry].rect, filesContent);
                }
            }
            UpdateSelectedEntry();
        }
        if (ZInputSystem.Instance.RButtonPressedUI()) {
            if (_driveSelected) {
                if (loadDriveEntries.Count > 0) {
                    _curDirEntry = Mathf.Min(_curDirEntry + 9, loadDriveEntries.Count - 1);
                    CheckScrolling(viewPortDrive, loadDriveEntries[_curDirEntry].rect, driveContent);
                }

            } else {
                if (loadGameEntries.Count > 0) {
                    _curEntry = Mathf.Min(_curEntry + 9, loadGameEntries.Count - 1);
                    RefreshGameInfo(loadGameEntries[_curEntry].GetFilenameWithPath());
                    CheckScrolling(viewPort, loadGameEntries[_curEntry].rect, filesContent);
                }
            }
            UpdateSelectedEntry();
        }

        // In the folder pane Accept navigates. In the file pane it loads the highlighted file, and
        // does nothing when the pane is empty.
        if (ZInputSystem.Instance.AcceptPressedUI()) {
            if (_driveSelected) {
                ChangeFolder(loadDriveEntries[_curDirEntry].GetFilenameWithPath());
            } else if (loadGameEntries.Count > 0) {
                LoadGame(loadGameEntries[_curEntry].GetFilenameWithPath(), false);
            }
        }

        if(loadGameEntries == null) {
            return;
        }

        // Each frame, only files that overlap the viewport and are not yet cached get read, so
        // each file is read at most once for the life of this component. Files whose header reads
        // as null count as having no enhancement.
        if (!isGenericOpen) {
            for (int i = 0; i < loadGameEntries.Count; i++) {
                if (!RectOverlaps(loadGameEntries[i].GetRectTransform(), viewPort)) {
                    continue;
                }

                //don't overwrite existing checks
                if (!enhancementCheck.ContainsKey(loadGameEntries[i].GetFilenameWithPath())) {
                    byte[] data = GetFirst64K(loadGameEntries[i].GetFilenameWithPath());
                    bool hasEnhancement = false;
                    if (data != null) {
                        hasEnhancement = MainMenuManager.Instance.uiInterface.HasEnhancement(data);
                    }
                    enhancementCheck.Add(loadGameEntries[i].GetFilenameWithPath(), hasEnhancement);

                    loadGameEntries[i].SetEnhancement(enhancementCheck[loadGameEntries[i].GetFilenameWithPath()]);
                }
            }
        }
    }
}
