using System.Collections;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;
#if BUILD_PLATFORM_STEAM
using Steamworks;
#endif

public class MainMenuManager : MonoBehaviour
{
    [System.Serializable]
    public class GameSpecificSettings
    {
        public bool disEnhanceHires;
        public bool disEnhanceTextures;
        public bool disEnhance3D;
        public bool disEnhanceAudio;
        public bool disEnhanceOC;
        public bool disEnhanceWide;
        public bool disEnhanceBorder;
    }
    [System.Serializable]
    public class MainMenuSettings
    {
        public bool welcomeDialogShown;
        public string lastLoadedFile;
        public bool[] loadedFilesLocked;
        public List<string> lastLoadedFiles = new List<string>();
        public bool startAtQuick;
        public string loadPath;
        public EmuUIInterface.SaveData saveData;
        public Dictionary<(ZInputSystem.GameInput,int),ZInputSystem.InputConfig> inputData;
        public Dictionary<string, GameSpecificSettings> gameSettings;
        public bool swapAcceptCancel;
        public int rewindMode;
        public int numRewindFrames;
        public int rewindFPS;
        public float rewindSpeed;
        public bool rewindDisabled;
        public bool rewindWidgetDisabled;
        public bool historyDisabled;
        public bool historyWidgetDisabled;
        public bool enhanceWidgetDisabled;
        public bool autoLoadLastSaveState;
        public bool rightStickGameSpeed;
        public bool noDirectoryForSaves;
        public bool snesRumble;

        public int mobileResX;
        public int mobileResY;
        public int numLaunches;
        public bool mobileHideHUD;
        public float uiVolumeInv;
        public float gameVolumeInv;
        public bool allowLoadFromTap;
        public System.DateTime lastVersionCheck;
        public float lastVersionChecked;
        public int guiEffect;

        public bool use87aspect;
    }
    public Camera mainCamera,secondCamera,previewCamera;
    public RawImage gameImage;
    public MainMenuEntry[] entries;
    public MainMenuMenu[] menus;
    public MainMenuMenu loadMenu,  recentMenu;
    public ModUIManager modUIManager;
    public TextMeshProUGUI modDataText;
    public GameStateUI gameStateUI;
    int curEntry;
    MainMenuMenuEntry subMenuEntry;
    public MainMenuSettings mainMenuSettings { get; set; }
    public string gameToLoad { get; set; }
    public bool gameLoadLastState { get; set; }

    public bool gameRunning { get; set; }

    public EmuUIInterface uiInterface { get; set; }

    public GameObject loadDialog, inputDialog, optionsDialog, guiDialog, gameSpecificDialog, cheatDialog,
        aboutDialog, welcomeDialog,enhancementDialog, slotSelectOverlay, supportUs, newVersion;
    public ModData modData { get; set; }
    public ModData audioModData { get; set; }
    public ModProjectData modProject { get; set; }
    
    public static MainMenuManager Instance;

    public BasicOverlay genericDialog;
    public MainMenuMenuEntry[] cheatCodeEntries;

    float ignoreInputTime;
    public LoadGameOverlay genericOpenOverlay;
    public GameObject guiSnow;
    public Image windowedIcon;
    public Sprite toWindowedIcon, toFullScreenIcon;
    public RectTransform menuBar,shadow;

    public TextMeshProUGUI testText;
    public WidgetManager widgetManager;
    public AudioSource sfxSource,gameSource;
    public AudioClip audioEnterGUI, audioClick, audioButtonPress, audioOverlayClick;

    public List<GameObject> overlays { get; set; } = new List<GameObject>();

    public Canvas parentCanvas;
    RenderTexture mainCameraRenTexture;

    public Transform mouseDebugCursor;
    public GameObject devBuild;
    public GameObject playButton;
    public VersionNo version;
    public TextMeshProUGUI versionNo,versionNo2;
    public GameObject mobileControls;
    public GameObject mobileControlsPhone;

    public ZInputSystem zInputSystem;

    public System.Action resolutionChanged { get; set; }

    static public int GetAndroidVersionCode()
    {
        return 0;
    }

    void Awake()
    {
        Instance  = this;

        int version_code = GetAndroidVersionCode();
        if(version_code>0)
        {
            versionNo.text = version.Version+"("+version_code.ToString()+")";
            versionNo2.text = version.Version + "(" + version_code.ToString() + ")";
        }
        else
        {
            versionNo.text = version.Version;
            versionNo2.text = version.Version;
        }
        loadDialog.SetActive(false);
        inputDialog.SetActive(false);
        optionsDialog.SetActive(false);
        guiDialog.SetActive(false);
        cheatDialog.SetActive(false);
        aboutDialog.SetActive(false);
        playButton.SetActive(false);

        menuBar.sizeDelta -= new Vector2(70, 0);
        shadow.sizeDelta -= new Vector2(70, 0);

        {
            //Adjust Entries
            MainMenuEntry[] copyEntries = new MainMenuEntry[entries.Length - 1];
            entries[entries.Length - 1].gameObject.SetActive(false);
            for (int i = 0; i < entries.Length - 1; i++)
            {
                copyEntries[i] = entries[i];
            }
            entries = copyEntries;
        }

        {
            if(Screen.dpi == 0)
            {
                mobileControls = mobileControlsPhone;
                zInputSystem._touchManager = mobileControlsPhone.GetComponent<TouchManager>();
            }
            else
            {
                float widthInches = Screen.width / Screen.dpi;
                float heightInches = Screen.height / Screen.dpi;

                float diagonalInches = Mathf.Sqrt(Mathf.Pow(widthInches, 2f)
                    + Mathf.Pow(heightInches, 2f));

                if (diagonalInches <= 7.5f)
                {
                    mobileControls = mobileControlsPhone;
                    zInputSystem._touchManager = mobileControlsPhone.GetComponent<TouchManager>();
                }
            }
        }
    }

    RenderTexture CreateRenderTexture()
    {
        int width = Screen.width;
        int height = Screen.height;

        Debug.Log("Create Render Texture - Main Menu " + width.ToString());
        RenderTexture texture = new RenderTexture(width, height, 32, RenderTextureFormat.ARGB32);
        texture.filterMode = FilterMode.Point;
        texture.Create();

        RenderTexture oldRen = RenderTexture.active;
        RenderTexture.active = texture;
        GL.Clear(true, true, Color.black);
        RenderTexture.active = oldRen;

        return texture;
    }

    public bool IsInMenu()
    {
        return gameObject.activeSelf;
    }

    public void AudioClick()
    {
        sfxSource.clip = audioClick;
        sfxSource.Play();
    }

    public void AudioButtonClick()
    {
        sfxSource.clip = audioButtonPress;
        sfxSource.Play();
    }

    public void AudioOpenOverlay()
    {
        sfxSource.clip = audioOverlayClick;
        sfxSource.Play();
    }
    public void AudioMenu()
    {
        sfxSource.clip = audioEnterGUI;
        sfxSource.Play();
    }

    void OnResolutionChanged()
    {
        {
            if(mainCameraRenTexture!=null)    
            {
                mainCameraRenTexture.Release();

                mainCameraRenTexture.width = Screen.width;
                mainCameraRenTexture.height = Screen.height;
                mainCameraRenTexture.Create();
            }
        }

        mainCamera.ResetAspect();
        previewCamera.ResetAspect();
        UpdateGameImageScalar();
        AdjustUIForSafeAreaAndAspect();
    }
    void AdjustUIForSafeAreaAndAspect()
    {


        // Calculate aspect and decide canvas scaling
        float screenAspect = (float)Screen.width / (float)Screen.height;

        var canvasScaler = parentCanvas.GetComponent<UnityEngine.UI.CanvasScaler>();
        if (canvasScaler != null)
        {
            canvasScaler.matchWidthOrHeight = (screenAspect >= 1.0f) ? 1f : 0f;
        }


        // Adjust safe area
        if (menuBar != null)
        {
            // Get the usable safe area
            Rect safeArea = Screen.safeArea;

            // Distance from top of the physical screen down to the safe area's top edge
            float distanceFromTopOfScreen = Screen.height - safeArea.yMax;

            // Convert that distance from screen pixels to canvas units
            float pixelsToCanvasScale = canvasScaler != null
                ? parentCanvas.GetComponent<RectTransform>().rect.height / Screen.height
                : 1f;

            if (canvasScaler != null && canvasScaler.matchWidthOrHeight == 0f)
            {
                // scaling off the width
                pixelsToCanvasScale = parentCanvas.GetComponent<RectTransform>().rect.width / Screen.width;
            }

            float distanceFromTopOfScreenCanvasSpace = distanceFromTopOfScreen * pixelsToCanvasScale;

            // Now move the menuBar down from the top enough so it stays inside the safe area
            Vector2 oldPos = menuBar.anchoredPosition;
            oldPos.y = -distanceFromTopOfScreenCanvasSpace;
            menuBar.anchoredPosition = oldPos;

            if (shadow != null)
            {
                Vector2 oldPosShadow = shadow.anchoredPosition;
                oldPosShadow.y = -distanceFromTopOfScreenCanvasSpace;
                shadow.anchoredPosition = oldPosShadow;
            }
        }
    }
    public RenderTexture GetMainScreenRenderTexture()
    {
        return mainCameraRenTexture;
    }
    public void SwitchToPreviewCamera()
    {
        previewCamera.transform.parent.gameObject.SetActive(true);
        mainCamera.gameObject.SetActive(false);
    }

    public void SwitchToGameCamera()
    {
        previewCamera.transform.parent.gameObject.SetActive(false);
        mainCamera.gameObject.SetActive(true);
    }
    public GameSpecificSettings GetGameSettings()
    {
        if (mainMenuSettings == null)
            return null;

        if (string.IsNullOrEmpty(loadedGameFilename))
            return null;

        if (mainMenuSettings.gameSettings == null)
        {
            mainMenuSettings.gameSettings = new Dictionary<string, GameSpecificSettings>();
        }

        if (!mainMenuSettings.gameSettings.ContainsKey(loadedGameFilename))
        {
            //Blank Entry
            mainMenuSettings.gameSettings.Add(loadedGameFilename, new GameSpecificSettings());
        }
        return mainMenuSettings.gameSettings[loadedGameFilename];
    }

    public void OnWindow()
    {
        windowedIcon.sprite = !Screen.fullScreen ? toWindowedIcon : toFullScreenIcon;

        if (Screen.fullScreenMode == FullScreenMode.Windowed)
        {
            Screen.fullScreenMode = FullScreenMode.ExclusiveFullScreen;
            windowedIcon.sprite = toWindowedIcon;
        }
        else
        {
            Screen.fullScreenMode = FullScreenMode.Windowed;
            windowedIcon.sprite = toFullScreenIcon;
        }
    }
    public void OnExit()
    {
        Application.Quit();
    }
    public void OnPlay()
    {
        if (gameRunning == true)
            ContinueGame();
    }

    public void UpdateVolumes()
    {
        gameSource.volume = 1-mainMenuSettings.gameVolumeInv;
        sfxSource.volume = 1- mainMenuSettings.uiVolumeInv;
    }
    public void ChangeResolution(int width, int height)
    {
    }

    void CopyHomebrewROM()
    {
        string gameName = "testgame.smc";
        string destinationPath = Path.Combine(Application.persistentDataPath, gameName);

        if (!File.Exists(destinationPath))
        { Debug.Log("FILE NOT EXIST");
            // Load the file as a TextAsset from Resources and copy it
            TextAsset romAsset = Resources.Load<TextAsset>(gameName);
            if (romAsset != null)
            { Debug.Log("COPIED");
                // Write the binary data into the new destination file
                File.WriteAllBytes(destinationPath, romAsset.bytes);
                Debug.Log("File copied to: " + destinationPath);
            }
            else
            {
                Debug.LogError("Resource not found!");
            }
        }else
        {
            Debug.Log("FILE EXISTS "+Application.persistentDataPath);

        }
    }
    public void Initialize(EmuUIInterface uiInterface)
    {
        if (Instance == null)
            Instance = this;

        secondCamera.gameObject.SetActive(false);

        windowedIcon.sprite = Screen.fullScreen? toWindowedIcon:toFullScreenIcon;
        resolutionChanged += OnResolutionChanged;
        this.uiInterface = uiInterface;

        gameRunning = false;
        LoadMainMenuSave();
        Debug.Log("LoadMainMenuSave");
        mainCameraRenTexture = CreateRenderTexture();
        UpdateGameImageScalar();

        mainCamera.targetTexture = mainCameraRenTexture;
        previewCamera.targetTexture = mainCameraRenTexture;
        gameImage.texture = mainCameraRenTexture;

        previewCamera.transform.parent.gameObject.SetActive(false);
        mobileControls.SetActive(false);

        curEntry = 1;
        if (mainMenuSettings != null)
        {
            Debug.Log("START QUICK "+ mainMenuSettings.startAtQuick);
            curEntry = mainMenuSettings.startAtQuick == true ? 0 : 1;

            mainMenuSettings.numLaunches++;
            if(mainMenuSettings.numLaunches == 10)
            {
                supportUs.SetActive(true);
            }
            UpdateVolumes();
        }
        SetPressedStates();
        CheatCodeRefresh();
        RecentRefresh();

        UpdateGUIEffects();
        AdjustUIForSafeAreaAndAspect();

        if (mainMenuSettings != null)
        {
            //Check for New Versions
            if (Mathf.Abs((int)(System.DateTime.Now - mainMenuSettings.lastVersionCheck).TotalDays) > 0)
            {
                mainMenuSettings.lastVersionCheck = System.DateTime.Now;

                float curVer = GetVersion(version.Version);

                float lastCheck = mainMenuSettings.lastVersionChecked;
                if (lastCheck> curVer)
                {
                    curVer = lastCheck;
                }

                string uri = "https://updates.example/version.txt";
                StartCoroutine(CheckForNewVersion(uri, Mathf.Max(curVer,lastCheck)));
            }
        }
    }
    IEnumerator CheckForNewVersion(string uri, float knownVersion)
    {
        using (UnityWebRequest webRequest = UnityWebRequest.Get(uri))
        {
            // Request and wait for the desired page.
            yield return webRequest.SendWebRequest();

            if (webRequest.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError("Error: " + webRequest.error);
            }
            else
            {
                string rawText = webRequest.downloadHandler.text;

                Debug.Log("Received: " + rawText);

                string[] lines = rawText.Split(new[] { "\r\n", "\r", "\n" }, System.StringSplitOptions.None);

                string platform = "NOPLATFORM:";

                platform = "Windows,";

                foreach (string line in lines)
                {
                    if(line.StartsWith(platform))
                    {
                        float ver = GetVersion(line.Substring(platform.Length));

                        Debug.Log("Newest Ver: "+ver.ToString()+" (Check: "+knownVersion.ToString()+")");
                        if (ver>knownVersion+float.Epsilon)
                        {
                            Debug.Log("NEW VERSION FOUND!");

                            newVersion.SetActive(true);

                            mainMenuSettings.lastVersionChecked = ver;
                        }
                    }
                }

            }
        }
    }

    float GetVersion(string ver)
    {
        //Trim out Versioning
        if (ver.ToUpper().StartsWith("V"))
        {
            ver = ver.Substring(1, ver.Length - 1);
        }
        if (ver.ToUpper().EndsWith("B"))
        {
            ver = ver.Substring(0, ver.Length - 1);
        }

        float result;

        if (float.TryParse(ver, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out result))
        {
            return result;
        }
        return 0;
    }
    void UpdateGameImageScalar()
    {

        if (gameImage != null)
        {
            
            //1.33333 = 4:3 Ratio
            float aspect = 1+0.75f * ((float)Screen.width / (float)Screen.height-1.3333334f);
            gameImage.transform.localScale = new Vector3(aspect*0.75f, 1, 0);
        }
    }
    public void UpdateGUIEffects()
    {
        guiSnow.SetActive(mainMenuSettings.guiEffect==0);
    }

    public void CheatCodeRefresh()
    { 
        int cheatEntry = 0;

        List<EmuUIInterface.CheatCode> cheats = uiInterface.cheatCodes;
        if (cheats != null)
        {
            foreach (EmuUIInterface.CheatCode cheatCode in cheats)
            {
                if(cheatCode.favorite)
                {
                    if (cheatEntry < cheatCodeEntries.Length)
                    {
                        cheatCodeEntries[cheatEntry].image.gameObject.SetActive(true);
                        if(cheatCode.enabled)
                            cheatCodeEntries[cheatEntry].image.sprite = cheatCodeEntries[cheatEntry].spriteB;
                        else
                            cheatCodeEntries[cheatEntry].image.sprite = cheatCodeEntries[cheatEntry].spriteA;

                        cheatCodeEntries[cheatEntry].text.text = "      " + cheatCode.description;
                        cheatEntry++;
                    }
                }
            }
        }

        while (cheatEntry<cheatCodeEntries.Length)
        {
            {                   
                cheatCodeEntries[cheatEntry].image.gameObject.SetActive(false);
                cheatCodeEntries[cheatEntry].text.text = cheatEntry.ToString() + ".";
                cheatEntry++;
            }
        }

        uiInterface.ApplyCheatCodes();

    }
    // The recent menu's entries show the recent files in their places; an empty place stays blank.
    void RecentRefresh()
    {
        int place = 0;
        foreach (MainMenuMenuEntry entry in recentMenu.entries)
        {
            if (entry.action == MainMenuMenuEntry.EntryAction.Recent)
            {
                entry.text.text = place < mainMenuSettings.lastLoadedFiles.Count ? Path.GetFileName(mainMenuSettings.lastLoadedFiles[place]) : "";
                place++;
            }
        }
    }
    public void GenericOpenOverlay(string[] extensions, LoadGameOverlay.OnAccepted onAccept)
    {
        genericOpenOverlay.customExtensions = extensions;
        genericOpenOverlay.onAccept = onAccept;
        genericOpenOverlay.gameObject.SetActive(true);

    }

    public bool IsInputDisabled()
    {
        return overlays.Count > 0;
    }
    private void OnEnable()
    {
        ignoreInputTime = 0.1f;
    }
    public void ShowBasicDialog(string title, string description)
    {
        genericDialog.onAccept = null;
        genericDialog.gameObject.SetActive(true);
        genericDialog.title.text = title;
        genericDialog.body.text = description;
        genericDialog.button1Text.text = "OK";
        genericDialog.onAccept = null;
        genericDialog.button2.SetActive(false);
    }

    public void ShowBasicDialogYesNo(string title, string description, BasicOverlay.OnAcceptDelegate onAccept)
    {
        genericDialog.gameObject.SetActive(true);
        genericDialog.title.text = title;
        genericDialog.body.text = description;
        genericDialog.button1Text.text = "NO";
        genericDialog.button2Text.text = "YES";
        genericDialog.onAccept = onAccept;
        genericDialog.button2.SetActive(true);
    }
    public void TurnOnSubMenu(MainMenuMenuEntry menuEntry)
    {
        menuEntry.attachedSubMenu.gameObject.SetActive(true);
        menuEntry.attachedSubMenu.DisableMenuEntry();

        subMenuEntry = menuEntry;
        
    }
    public void TurnOffSubMenu()
    {
        if (subMenuEntry != null)
        {
            subMenuEntry.attachedSubMenu.DisableMenuEntry();
            subMenuEntry.attachedSubMenu.gameObject.SetActive(false);

            subMenuEntry = null;
        }
    }

    public void SubmenuItemSelected()
    {
        subMenuEntry.attachedSubMenu.EnableMenuEntry();
    }

    //Either we or our submenu are in the menu
    public bool IsSubmenuActive()
    {
        if (subMenuEntry != null)
        {
            if (subMenuEntry.attachedSubMenu.IsMenuActive())
                return true;
        }
        return false;
    }

    void OnApplicationQuit()
    {
    }

    string loadedGameFilename;
    public string GetLoadedGameFilename()
    {
        return loadedGameFilename;
    }
    public bool LoadGame(string fileName, bool loadLastState=false)
    {
        if (File.Exists(fileName) == false)
        {
            ShowBasicDialog("Error", "Error loading ROM. File is not found.");
            return false;
        }
        
        try
        {
            modUIManager.LoadNewGame();

            previewCamera.transform.parent.gameObject.SetActive(false);
            mainCamera.gameObject.SetActive(true);

            gameToLoad = fileName;
            loadedGameFilename = fileName;

            this.gameLoadLastState = loadLastState || mainMenuSettings.autoLoadLastSaveState;
            Debug.Log(gameLoadLastState + " " + mainMenuSettings.autoLoadLastSaveState);
            string fileID = Path.GetFileNameWithoutExtension(fileName);
            if (uiInterface.saveData.data == null)
            {
                uiInterface.saveData.data = new Dictionary<string, EmuUIInterface.GameSpecificData>();
            }
            if (!uiInterface.saveData.data.ContainsKey(fileID))
            {
                uiInterface.saveData.data.Add(fileID, new EmuUIInterface.GameSpecificData());
            }
            uiInterface.gameSaveData = uiInterface.saveData.data[fileID];

            uiInterface.gameSaveData.timesLoaded++;
            mainMenuSettings.lastLoadedFile = fileName;
            //Add Last Loaded Files
            if (mainMenuSettings.lastLoadedFiles == null)
            {
                mainMenuSettings.lastLoadedFiles = new List<string>();
            }
            while (mainMenuSettings.lastLoadedFiles.Count < 10)
            {
                mainMenuSettings.lastLoadedFiles.Add("");
            }
            if (mainMenuSettings.loadedFilesLocked == null)
            {
                mainMenuSettings.loadedFilesLocked = new bool[10];
            }

            bool pushBack = true;
            if (mainMenuSettings.lastLoadedFiles.Contains(gameToLoad))
            {
                int index = mainMenuSettings.lastLoadedFiles.IndexOf(gameToLoad);
                if (mainMenuSettings.loadedFilesLocked[index] == false)
                {
                    mainMenuSettings.lastLoadedFiles[index] = "";
                }
                else
                {
                    pushBack = false;
                }
            }
            if (pushBack == true)
            {
                //Push Back File List
                string temp = gameToLoad;
                for (int i = 0; i < 10; i++)
                {
                    if (mainMenuSettings.loadedFilesLocked[i] == true)
                        continue;

                    if (string.IsNullOrEmpty(mainMenuSettings.lastLoadedFiles[i]))
                    {
                        mainMenuSettings.lastLoadedFiles[i] = temp;
                        break;
                    }
                    else
                    {
                        string old = mainMenuSettings.lastLoadedFiles[i];
                        mainMenuSettings.lastLoadedFiles[i] = temp;
                        temp = old;
                    }

                }
            }


            //Mod Support
            modData = null;
            audioModData = null;
            modProject = null;
            uiInterface.SetModData(modData);
            uiInterface.SetAudioModData(audioModData);


            SaveMainMenuSave();
            gameObject.SetActive(false);

            curEntry = 1;
            TurnOffSubMenu();
            SetPressedStates();

            gameRunning = true;
            playButton.SetActive(true);

            mainCamera.targetTexture = null;
            CheatCodeRefresh();
            RecentRefresh();
        }
        catch (System.Exception e)
        {
            ShowBasicDialog("Error", e.Message);
            return false;
        }

        return true;
    }

    public EmuUIInterface.GameSpecificData GetGameSpecificSave(string filename)
    {
        string fileID = Path.GetFileNameWithoutExtension(filename);
        //Return Null
        if (uiInterface.saveData == null)
            return null;
        if (uiInterface.saveData.data == null)
            return null;
        if (uiInterface.saveData.data.ContainsKey(fileID))
        {
            return uiInterface.saveData.data[fileID];
        }
        return null;
    }
    void OnDestroy()
    {
        SaveMainMenuSave();
    }

    public void OpenMenu()
    {
        gameObject.SetActive(true);
        mainCamera.targetTexture = mainCameraRenTexture;

        mobileControls.SetActive(false);
    }
    void LoadMainMenuSave()
    {
        Debug.Log("LOAD SETTINGS");

        string destination = Application.persistentDataPath + "/szsnes_ui.data";


            if (File.Exists(destination))
            {

                FileStream file = new FileStream(destination, FileMode.Open);
                var bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                MainMenuSettings settings = null;
                try
                {
                    settings = bf.Deserialize(file) as MainMenuSettings;
                }
                catch (System.Exception)
                {
                }
                uiInterface.SetDefaultSaveInfo();

                file.Close();
                // A file that cannot be read gives the same defaults as no file.
                mainMenuSettings = settings ?? new MainMenuSettings();
            }
        else
        {
            mainMenuSettings = new MainMenuSettings();
            uiInterface.SetDefaultSaveInfo();
        }
        
        if(mainMenuSettings.saveData == null)
        {
            mainMenuSettings.saveData = new EmuUIInterface.SaveData();
        }

        if (mainMenuSettings.inputData == null)
        {
            mainMenuSettings.inputData = ZInputSystem.GetDefaultSave();
        }
        
        uiInterface.saveData = mainMenuSettings.saveData;

        //Rewind OVERRIDE
        mainMenuSettings.rewindMode = 0;
        mainMenuSettings.rewindFPS = 8;
        mainMenuSettings.numRewindFrames = 240;
        mainMenuSettings.rewindSpeed = 2.5f;

        uiInterface.SetupSaveFrames(this);

        if (mainMenuSettings.welcomeDialogShown == false)
        {
            AudioOpenOverlay();
            welcomeDialog.SetActive(true);
            enhancementDialog.SetActive(true);

            mainMenuSettings.welcomeDialogShown = true;
        }
    }

    public void SaveMainMenuSave()
    {
        string destination = Application.persistentDataPath + "/szsnes_ui.data";
        Debug.Log("Save: " + destination);


        FileStream file = new FileStream(destination, FileMode.Create);
        var bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
        bf.Serialize(file, mainMenuSettings);
        bf.Serialize(file, uiInterface.GetEmuSpecificSaveInfo());

        file.Close();
    }

    public void ResetGame()
    {
        previewCamera.transform.parent.gameObject.SetActive(false);
        mainCamera.gameObject.SetActive(true);

        uiInterface.SetCurrentScene("");

        uiInterface.ResetGame();
        gameObject.SetActive(false);

        mainCamera.targetTexture = null;
    }
    public void ContinueGame()
    {
        previewCamera.transform.parent.gameObject.SetActive(false);
        mainCamera.gameObject.SetActive(true);

        Debug.Log("CONTINUE");
        uiInterface.ContinueGame();
        gameObject.SetActive(false);

        mainCamera.targetTexture = null;
    }
    void SetPressedStates()
    {
        for (int i = 0; i < entries.Length; i++)
        {
            entries[i].SetPressedState(i == curEntry);
        }
        uiInterface.inEditMenu = (curEntry == 3);
    }

    public void ButtonPressed(MainMenuEntry entry)
    {
        for (int i = 0; i < entries.Length; i++)
        {
            if (this.entries[i] == entry)
            {
                if (curEntry != i)
                {
                    TurnOffSubMenu();

                    curEntry = i;
                    SetPressedStates();
                    break;
                }
            }
        }
    }

    void Update()
    {
        UnityEngine.Scripting.GarbageCollector.CollectIncremental(UnityEngine.Scripting.GarbageCollector.incrementalTimeSliceNanoseconds);

        if (mouseDebugCursor.gameObject.activeSelf)
        {
            Camera eventCamera = null;
            if (parentCanvas.renderMode != RenderMode.ScreenSpaceOverlay)
                eventCamera = parentCanvas.worldCamera;

            Vector2 localPoint;
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(
                GetComponent<RectTransform>(), Input.mousePosition, eventCamera, out localPoint))
            {
                mouseDebugCursor.transform.localPosition = localPoint;
            }
        }
        if (IsInputDisabled() || ignoreInputTime > 0)
        {
            ignoreInputTime -= Time.deltaTime;
            return;
        }
        if (uiInterface.emuState == EmuUIInterface.EmuState.Normal)
        {
            {
                if (ZInputSystem.Instance.EscapePressed() || ZInputSystem.Instance.ButtonPressedThisFrame(0, ZInputSystem.GameInput.Run))
                {
                    if (gameRunning == true)
                        ContinueGame();

                }
            }
            if (ZInputSystem.Instance.RightPressedUI())
            {
                if(subMenuEntry!=null && subMenuEntry.attachedSubMenu.entries.Length>0)
                {
                    if (subMenuEntry.attachedSubMenu.IsMenuEntryDisabled() == false)
                    {
                        subMenuEntry.attachedSubMenu.EnableMenuEntry();
                        curEntry = (curEntry + 1) % entries.Length;
                        TurnOffSubMenu();
                        SetPressedStates();
                    }
                    else
                    {
                        subMenuEntry.attachedSubMenu.EnableMenuEntry();
                    }
                }else
                {
                    curEntry = (curEntry + 1) % entries.Length;
                    SetPressedStates();
                }
            }
            if (ZInputSystem.Instance.LeftPressedUI())
            {
                if (subMenuEntry != null)
                {
                    if (subMenuEntry.attachedSubMenu.IsMenuEntryDisabled() == false)
                    {
                        subMenuEntry.attachedSubMenu.DisableMenuEntry();
                    }
                    else
                    {
                        curEntry -= 1;
                        if (curEntry < 0)
                            curEntry = entries.Length - 1;

                        subMenuEntry.attachedSubMenu.EnableMenuEntry();
                        TurnOffSubMenu();
                    }
                }else
                {
                    curEntry -= 1;
                    if (curEntry < 0)
                        curEntry = entries.Length - 1;
                }
                SetPressedStates();

            }
        }
    }
}
