// The start's scene: builds the objects that the engine's scene would hold, with the references
// that the scripts' public fields expect. Fields that are not set by hand get their own child
// object (templates, texts, images), or the shared object of their type, or the nearest ancestor's.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Build resets the engine, creates an inactive root and adds the scene's components under it.
/// Components that other scripts reach by type are registered in the shared map, and the Build*
/// helpers wire arrays, templates and menus by hand. Fill then walks every component and gives each
/// unset public reference a value from Make, which tries the shared map first, then an ancestor,
/// then a new child. Only after that is the root switched on.
/// </summary>
public static class SceneBuilder
{
    /// <summary>
    /// Holds the built objects by role, so the caller can reach them and ReportScreen can compare
    /// one frame with the next; each field is set once, in Build or its helpers.
    /// </summary>
    public class Scene
    {
        public GameObject root;
        public MasterExecutor executor;
        public ZSNESUIInterface ui;
        public MainMenuManager menu;
        public ZInputSystem input;
        public RomLoader romLoader;
        public GameStateUI hud;
        public LoadGameOverlay loadOverlay, openOverlay;
        public InputOverlay inputOverlay;
        public OptionsOverlay optionsOverlay;
        public CheatOverlay cheatOverlay;
        public SaveStateSelectOverlay slotOverlay;
        public BasicOverlay dialog;
        public AudioReplaceOverlay audioOverlay;
        public UIZPositionOverlay zOverlay;
        public TexturePickerOverlay texturePicker;
        public EnhancementOverlay enhancementOverlay;
        public WidgetManager widgetManager;
        public ModUIManager modUIManager;
        public ModAudioManager modAudioManager;
        public MaterialEditor materialEditor;
        public TilePreviewCamera tilePreview;
        public PreviewWidget preview;
        public SceneConfig sceneConfig;
        public TileEditor tileEditor;
        public Toggle[] previewLayers, previewLines;
        public Toggle spriteAcc;

        /// <summary>
        /// Starts empty, so an HUD that still shows no text prints nothing on the first report.
        /// </summary>
        string lastHud = "";
        /// <summary>
        /// Starts null, which no joined string equals, so the first report always prints a screen
        /// line, for example "[screen] game" when nothing is open.
        /// </summary>
        string lastScreen;

        // Prints what a person would see change: the HUD text and the open dialogs.
        public void ReportScreen(TextWriter output)
        {
            // A missing text component counts as empty text instead of failing.
            string hudText = hud.text != null ? hud.text.text : "";
            if (hudText != lastHud)
            {
                lastHud = hudText;
                output.WriteLine("[hud] " + hudText);
            }
            List<string> open = new List<string>();
            // activeSelf reads the menu object's own flag, not whether its parents are active.
            if (menu.gameObject.activeSelf)
            {
                open.Add("menu");
            }
            // Each overlay in menu.overlays is listed by its GameObject name, in the order that
            // list holds them, so the names given in Build (Options, Cheats and so on) are what
            // the report shows.
            foreach (GameObject overlay in menu.overlays)
            {
                open.Add(overlay.name);
            }
            // Example: the menu active with Options and Cheats in the list gives "menu, Options,
            // Cheats"; only a change in this string prints a new line.
            string screen = string.Join(", ", open);
            if (screen != lastScreen)
            {
                lastScreen = screen;
                // An empty list means nothing covers the game, so it is reported as "game".
                output.WriteLine("[screen] " + (screen.Length > 0 ? screen : "game"));
            }
        }
    }

    /// <summary>
    /// Maps an exact field type to the one component that Make hands to every unset field of that
    /// type. A later registration of the same type replaces the earlier one, and a field typed as a
    /// base class does not match a component registered under a derived type.
    /// </summary>
    static readonly Dictionary<Type, Component> shared = new Dictionary<Type, Component>();

    public static Scene Build(string persistentDataPath)
    {
        EngineRunner.Reset();
        // CreateDirectory leaves an existing folder as it is, so a data folder from an earlier run
        // is kept.
        Directory.CreateDirectory(persistentDataPath);
        EngineRunner.SetPaths(persistentDataPath, Environment.CurrentDirectory);
        EngineRunner.ResourcesFolder = Path.Combine(AppContext.BaseDirectory, "Resources");
        // Drops the registrations of any earlier Build, so Make never hands out a component from a
        // former scene.
        shared.Clear();

        Scene s = new Scene();
        s.root = new GameObject("Scene");
        // The root stays inactive while everything under it is built and filled, and is switched
        // on only at the end, so no component under it is enabled while its references are still
        // unset.
        s.root.SetActive(false);
        Transform root = s.root.transform;

        // The named overload puts the shared component on a new child of the given parent; the
        // GameObject overload adds it to an object that already exists.
        s.input = Shared<ZInputSystem>("InputSystem", root);
        s.romLoader = Shared<RomLoader>("RomLoader", root);

        GameObject emulator = Child("Emulator", root).gameObject;
        // The emulator's core components share one GameObject, so a GetComponent call on any of
        // them reaches the others.
        s.executor = Shared<MasterExecutor>(emulator);
        s.ui = Shared<ZSNESUIInterface>(emulator);
        // Also registered under the abstract base: Make matches exact types and skips abstract
        // ones, so without this entry a field typed EmuUIInterface would stay null.
        shared[typeof(EmuUIInterface)] = s.ui;
        // The scene's normal and texture maps, read when the renderer starts: the art is not
        // shipped, so each is a blank placeholder with a name of its own.
        s.ui.normalMaps = new Texture[] { new Texture2D(1, 1) { name = "BlankNormalMap" } };
        s.ui.textureMaps = new Texture[] { new Texture2D(1, 1) { name = "BlankTextureMap" } };
        // Registered only so that fields of these types elsewhere resolve to these single
        // instances; the return values are not kept.
        Shared<CPU65c816>(emulator);
        Shared<CPUSPC700>(emulator);
        Shared<DSPAudio>(emulator);
        Shared<SNESPPU>(emulator);
        Shared<MainMemoryMap>(emulator);
        Shared<PPURenderer>(emulator);
        // This AudioSource is not registered, so an AudioSource field on another object gets one
        // found on that object or its ancestors, or else a new one.
        emulator.AddComponent<AudioSource>();

        // Camera is registered only here, so every unset Camera field gets the main camera; the
        // second and preview cameras below are added plainly and stay out of the map.
        Camera mainCamera = Shared<Camera>("MainCamera", root);
        // The main screen's blit draws the game picture's texture through its material.
        Shared<MainScreenBlit>(mainCamera.gameObject).sourceRenderTexture = new RenderTexture(256, 224, 0);
        // The second camera is handed only to the menu, in the camera wiring below.
        Camera secondCamera = Child("SecondCamera", root).gameObject.AddComponent<Camera>();
        Transform previewRig = Child("PreviewRig", root);
        // The preview camera sits under PreviewRig, which carries TilePreviewCamera. It is set
        // into tilePreview.cam by hand, because Fill would give an unset Camera field the
        // registered main camera.
        Camera previewCamera = Child("PreviewCamera", previewRig).gameObject.AddComponent<Camera>();
        s.tilePreview = Shared<TilePreviewCamera>(previewRig.gameObject);
        s.tilePreview.cam = previewCamera;

        Transform canvas = Child("Canvas", root);
        canvas.gameObject.AddComponent<Canvas>();
        canvas.gameObject.AddComponent<CanvasScaler>();
        // The Canvas comes from AddComponent, not Shared, so it is registered by hand. The
        // RectTransform cast on the next line holds because Child creates every object with a
        // RectTransform.
        shared[typeof(Canvas)] = canvas.GetComponent<Canvas>();
        ((RectTransform)canvas).sizeDelta = new Vector2(1920, 1080);

        // The menu reads keys before the tools, so a key that closes a tool is not the menu's too.
        s.menu = Shared<MainMenuManager>("MainMenu", canvas);
        // These sit directly on the canvas and are registered, so fields of these types on other
        // scripts reach these instances.
        s.hud = Shared<GameStateUI>("HUD", canvas);
        s.modUIManager = Shared<ModUIManager>("ModUI", canvas);
        s.modAudioManager = Shared<ModAudioManager>("ModAudio", canvas);
        // ModAudioManager gets an AudioSource of its own, apart from the emulator's.
        s.modAudioManager.gameObject.AddComponent<AudioSource>();
        s.materialEditor = Shared<MaterialEditor>("MaterialEditor", canvas);
        // The preview is a child of the material editor, so hiding the editor hides it too.
        s.preview = Shared<PreviewWidget>("Preview", s.materialEditor.transform);
        // SceneConfig and TileEditor start inactive and unregistered; BuildEditMenu later gives
        // them BasicOverlay and hands their GameObjects to ModUIManager.
        s.sceneConfig = Overlay<SceneConfig>("SceneConfig", canvas);
        s.tileEditor = Overlay<TileEditor>("TileEditor", canvas);
        // VersionNo is only registered; the returned component is not kept.
        Shared<VersionNo>("Version", canvas);

        // The HUD widgets (rewind, history timeline) show with the menu and refresh when it opens.
        s.widgetManager = Shared<WidgetManager>("Widgets", s.menu.transform);
        // The menu receives all three cameras, the executor only the main one.
        s.menu.mainCamera = mainCamera;
        s.menu.secondCamera = secondCamera;
        s.menu.previewCamera = previewCamera;
        s.executor.mainCamera = mainCamera;
        // Resources.Load returns null for an asset that is not found, so without ModLoadData Build
        // throws here on .text; otherwise the JSON becomes the executor's ModLoadData.
        s.executor.modLoadData = JsonUtility.FromJson<ModLoadData>(Resources.Load<TextAsset>("ModLoadData").text);

        // Each Overlay call makes an inactive child of the canvas. The menu keeps either the
        // component or only its GameObject, depending on which one its field takes.
        s.dialog = Overlay<BasicOverlay>("Dialog", canvas);
        s.menu.genericDialog = s.dialog;
        // Two LoadGameOverlay objects exist, so that type is not registered. isGenericOpen is set
        // only on the second, the one the menu takes as genericOpenOverlay.
        s.loadOverlay = Overlay<LoadGameOverlay>("LoadGame", canvas);
        s.menu.loadDialog = s.loadOverlay.gameObject;
        s.openOverlay = Overlay<LoadGameOverlay>("OpenFile", canvas);
        s.openOverlay.isGenericOpen = true;
        s.menu.genericOpenOverlay = s.openOverlay;
        // Overlays passed true are registered, so another script's field of exactly that type gets
        // this instance instead of a new one.
        s.inputOverlay = Overlay<InputOverlay>("Input", canvas, true);
        s.menu.inputDialog = s.inputOverlay.gameObject;
        s.optionsOverlay = Overlay<OptionsOverlay>("Options", canvas, true);
        s.menu.optionsDialog = s.optionsOverlay.gameObject;
        s.cheatOverlay = Overlay<CheatOverlay>("Cheats", canvas, true);
        s.menu.cheatDialog = s.cheatOverlay.gameObject;
        s.slotOverlay = Overlay<SaveStateSelectOverlay>("SaveSlots", canvas, true);
        s.menu.slotSelectOverlay = s.slotOverlay.gameObject;
        // The executor and the menu hold the same slot overlay object.
        s.executor.slotSelectOverlay = s.slotOverlay.gameObject;
        // The favourite-name prompt is a child of the slot overlay, so it is hidden whenever that
        // overlay is.
        s.slotOverlay.enterFavoriteName = Overlay<BasicOverlay>("FavoriteName", s.slotOverlay.transform);
        s.enhancementOverlay = Overlay<EnhancementOverlay>("Enhancements", canvas, true);
        s.menu.enhancementDialog = s.enhancementOverlay.gameObject;
        s.audioOverlay = Overlay<AudioReplaceOverlay>("AudioReplace", canvas, true);
        s.zOverlay = Overlay<UIZPositionOverlay>("LayerDepths", canvas, true);
        s.texturePicker = Overlay<TexturePickerOverlay>("TexturePicker", canvas, true);
        // These plain dialogs are BasicOverlay objects known only by their GameObject. None is
        // registered, so a BasicOverlay field elsewhere is not tied to any of them.
        s.menu.guiDialog = Overlay<BasicOverlay>("GuiOptions", canvas).gameObject;
        s.menu.gameSpecificDialog = Overlay<BasicOverlay>("GameOptions", canvas).gameObject;
        s.menu.aboutDialog = Overlay<BasicOverlay>("About", canvas).gameObject;
        s.menu.welcomeDialog = Overlay<BasicOverlay>("Welcome", canvas).gameObject;
        s.menu.supportUs = Overlay<BasicOverlay>("Support", canvas).gameObject;
        s.menu.newVersion = Overlay<BasicOverlay>("NewVersion", canvas).gameObject;
        // One MobileControls object, with a TouchManager, serves as both mobileControlsPhone and
        // mobileControls.
        s.menu.mobileControlsPhone = Child("MobileControls", canvas).gameObject;
        s.menu.mobileControlsPhone.AddComponent<TouchManager>();
        s.menu.mobileControls = s.menu.mobileControlsPhone;
        // parentCanvas is the same Canvas registered above.
        s.menu.parentCanvas = canvas.GetComponent<Canvas>();

        // Order matters: BuildEditMenu indexes menus[3] from BuildMenu, and BuildMenuParts uses
        // gameSpecificDialog set above. All five helpers run before Fill, so Fill finds their
        // fields already set and makes no objects of its own for them.
        BuildMenu(s);
        BuildOverlays(s);
        BuildSlotGrids(s);
        BuildMenuParts(s);
        BuildEditMenu(s);

        // The component list is taken once and includes inactive objects. Components that Fill
        // creates along the way are filled by Make's own call to Fill, not by this loop.
        foreach (Component c in s.root.GetComponentsInChildren<Component>(true))
        {
            Fill(c, 0);
        }
        // Runs after Fill, so input fields that Fill created also get an InputBoxHelper; one
        // already present is not added twice.
        foreach (TMP_InputField field in s.root.GetComponentsInChildren<TMP_InputField>(true))
        {
            if (field.GetComponent<InputBoxHelper>() == null)
            {
                field.gameObject.AddComponent<InputBoxHelper>();
            }
        }
        // Any rect still at zero size is given 100×20; the canvas keeps its 1920×1080.
        foreach (RectTransform rect in s.root.GetComponentsInChildren<RectTransform>(true))
        {
            if (rect.sizeDelta == Vector2.zero)
            {
                rect.sizeDelta = new Vector2(100, 20);
            }
        }

        // Switching the root on is the last step, after every reference is in place.
        s.root.SetActive(true);
        return s;
    }

    // The main menu's bar: its entries, the menu each opens, their sub-menus and the cheat
    // favourites. The last entry is the one MainMenuManager.Awake hides.
    static void BuildMenu(Scene s)
    {
        Transform bar = Child("MenuBar", s.menu.transform);
        s.menu.menuBar = (RectTransform)bar;
        // One action list per top-level entry, in the same order as names below, and the two
        // arrays must have equal length or actions[i] goes out of range. Example: Quick gets
        // Continue, Load and ten Recent places, twelve entries in all.
        MainMenuMenuEntry.EntryAction[][] actions =
        {
            // The recent games' places follow the quick menu's own entries.
            new[] { MainMenuMenuEntry.EntryAction.Continue, MainMenuMenuEntry.EntryAction.Load }.Concat(Repeat(MainMenuMenuEntry.EntryAction.Recent, 10)).ToArray(),
            new[] { MainMenuMenuEntry.EntryAction.Load, MainMenuMenuEntry.EntryAction.Continue, MainMenuMenuEntry.EntryAction.Reset,
                MainMenuMenuEntry.EntryAction.Cheat, MainMenuMenuEntry.EntryAction.None, MainMenuMenuEntry.EntryAction.Exit, MainMenuMenuEntry.EntryAction.GameOptions },
            new[] { MainMenuMenuEntry.EntryAction.Input, MainMenuMenuEntry.EntryAction.Options, MainMenuMenuEntry.EntryAction.Window,
                MainMenuMenuEntry.EntryAction.Enhancement, MainMenuMenuEntry.EntryAction.About },
            // The Edit menu: audio capture, the sub-menu of captured samples, the mod tools and the perspective edit.
            new[] { MainMenuMenuEntry.EntryAction.AudioCapture, MainMenuMenuEntry.EntryAction.None,
                MainMenuMenuEntry.EntryAction.TilePreview, MainMenuMenuEntry.EntryAction.LayerDepths, MainMenuMenuEntry.EntryAction.SceneConfig,
                MainMenuMenuEntry.EntryAction.TileEditor, MainMenuMenuEntry.EntryAction.MaterialEditor, MainMenuMenuEntry.EntryAction.Perspective },
            new MainMenuMenuEntry.EntryAction[0],
        };
        string[] names = { "Quick", "Game", "Config", "Edit", "Dev" };
        // entries[i] and menus[i] share an index, and entry i's menu field points at menus[i].
        s.menu.entries = new MainMenuEntry[names.Length];
        s.menu.menus = new MainMenuMenu[names.Length];
        for (int i = 0; i < names.Length; ++i)
        {
            MainMenuEntry entry = Child(names[i], bar).gameObject.AddComponent<MainMenuEntry>();
            // Each menu is a child of the main menu, not of the bar, and starts hidden.
            MainMenuMenu menu = Menu(names[i] + "Menu", s.menu.transform, actions[i]);
            entry.menu = menu;
            s.menu.entries[i] = entry;
            s.menu.menus[i] = menu;
        }
        // Quick doubles as the recent-games menu, and Game as the load menu.
        s.menu.recentMenu = s.menu.menus[0];
        s.menu.loadMenu = s.menu.menus[1];

        // The favourites menu has ten entries and is not in the menus array; it is reached only as
        // a sub-menu.
        MainMenuMenu cheatMenu = Menu("CheatFavourites", s.menu.transform, Repeat(MainMenuMenuEntry.EntryAction.CheatFavorite, 10));
        // This is the same array, not a copy, so the menu and the manager hold one set of entry
        // components.
        s.menu.cheatCodeEntries = cheatMenu.entries;
        // Index 4 of the Game menu is the None placeholder after Cheat (Load 0, Continue 1, Reset
        // 2, Cheat 3), so that placeholder carries the favourites.
        s.menu.menus[1].entries[4].attachedSubMenu = cheatMenu;
    }

    static MainMenuMenuEntry.EntryAction[] Repeat(MainMenuMenuEntry.EntryAction action, int count)
    {
        return Enumerable.Repeat(action, count).ToArray();
    }

    /// <summary>
    /// Each entry's child is named after its action, so repeated actions give siblings that share a
    /// name, such as ten "Recent". An empty list yields a menu with no entries, as for Dev.
    /// </summary>
    static MainMenuMenu Menu(string name, Transform parent, MainMenuMenuEntry.EntryAction[] actions)
    {
        MainMenuMenu menu = Child(name, parent).gameObject.AddComponent<MainMenuMenu>();
        menu.gameObject.SetActive(false);
        menu.entries = new MainMenuMenuEntry[actions.Length];
        for (int i = 0; i < actions.Length; ++i)
        {
            menu.entries[i] = Child(actions[i].ToString(), menu.transform).gameObject.AddComponent<MainMenuMenuEntry>();
            menu.entries[i].action = actions[i];
        }
        return menu;
    }

    // The parts of the overlays that a template or array holds.
    static void BuildOverlays(Scene s)
    {
        s.zOverlay.inputs = new TMP_InputField[5];
        s.zOverlay.scales = new TMP_InputField[5];
        s.zOverlay.toggles = new Toggle[5];
        // Five rows, each with a Z field, a Scale field and a Neutral toggle; index i is the same
        // row across all three arrays.
        for (int i = 0; i < 5; ++i)
        {
            s.zOverlay.inputs[i] = Child("Z" + i, s.zOverlay.transform).gameObject.AddComponent<TMP_InputField>();
            s.zOverlay.scales[i] = Child("Scale" + i, s.zOverlay.transform).gameObject.AddComponent<TMP_InputField>();
            s.zOverlay.toggles[i] = Child("Neutral" + i, s.zOverlay.transform).gameObject.AddComponent<Toggle>();
        }

        // The input overlay: the global tab and two controller tabs, one row per input and slot
        // (global inputs come before Up), and the hidden "press any key" prompt.
        InputOverlay io = s.inputOverlay;
        io.globalInputs = Child("GlobalInputs", io.transform).gameObject;
        io.controllerInputs = Child("ControllerInputs", io.transform).gameObject;
        io.tabs = new UITab[3];
        for (int i = 0; i < io.tabs.Length; ++i)
        {
            io.tabs[i] = Child("Tab" + i, io.transform).gameObject.AddComponent<UITab>();
        }
        List<UIInputEntry> globalRows = new List<UIInputEntry>(), controllerRows = new List<UIInputEntry>();
        // Enum.GetValues lists the values sorted by value, and each input gets two rows, slot 0
        // and slot 1, named like "Up.0" and "Up.1".
        foreach (ZInputSystem.GameInput gameInput in Enum.GetValues(typeof(ZInputSystem.GameInput)))
        {
            // Values below Up go to the global tab; Up and every later value go to the controller
            // tab.
            bool global = gameInput < ZInputSystem.GameInput.Up;
            for (int slot = 0; slot < 2; ++slot)
            {
                UIInputEntry row = Child(gameInput + "." + slot, (global ? io.globalInputs : io.controllerInputs).transform).gameObject.AddComponent<UIInputEntry>();
                row.gameInput = gameInput;
                row.slot = slot;
                (global ? globalRows : controllerRows).Add(row);
            }
        }
        // Each array holds both slots of each input, so its length is twice the number of inputs
        // on that tab.
        io.globalInputEntries = globalRows.ToArray();
        io.controllerInputEntries = controllerRows.ToArray();
        io.pressAnyPrompt = Child("PressAnyKey", io.transform).gameObject;
        io.pressAnyPrompt.SetActive(false);

        // The options overlay: one checkbox per option, the volume sliders, the resolution list
        // whose row template sits in the list.
        foreach (OptionsCheckbox.OptionType type in Enum.GetValues(typeof(OptionsCheckbox.OptionType)))
        {
            // One checkbox per option value, its child named after the value, so a new enum value
            // gets its checkbox from this loop alone.
            Child(type.ToString(), s.optionsOverlay.transform).gameObject.AddComponent<OptionsCheckbox>().optionType = type;
        }
        foreach (OptionsSlider.OptionType type in Enum.GetValues(typeof(OptionsSlider.OptionType)))
        {
            Child(type.ToString(), s.optionsOverlay.transform).gameObject.AddComponent<OptionsSlider>().optionType = type;
        }
        s.optionsOverlay.resControl = Child("Resolutions", s.optionsOverlay.transform).gameObject.AddComponent<ScrollViewControls>();
        // The resolution row template is a child of the list it fills.
        s.optionsOverlay.resControlEntry = Child("Resolution", s.optionsOverlay.resControl.transform).gameObject.AddComponent<ScrollViewControlEntry>();
        // The cheat list's row template is a list entry of the overlay's list.
        s.cheatOverlay.scrollViewControls = Child("CheatList", s.cheatOverlay.transform).gameObject.AddComponent<ScrollViewControls>();
        s.cheatOverlay.cheatEntry = Child("CheatEntry", s.cheatOverlay.scrollViewControls.transform).gameObject.AddComponent<CheatEntry>();
        s.cheatOverlay.cheatEntry.gameObject.AddComponent<ScrollViewControlEntry>().controls = s.cheatOverlay.scrollViewControls;
        // So is the audio overlay's replacement row template.
        s.audioOverlay.scrollViewControls = Child("ReplaceList", s.audioOverlay.transform).gameObject.AddComponent<ScrollViewControls>();
        s.audioOverlay.replaceEntry = Child("ReplaceEntry", s.audioOverlay.scrollViewControls.transform).gameObject.AddComponent<AudioReplaceEntry>();
        s.audioOverlay.replaceEntry.gameObject.AddComponent<ScrollViewControlEntry>().controls = s.audioOverlay.scrollViewControls;

        // The mod tools: two colour pickers that share the preview, the enhancement-mode switches,
        // the tile editor's swatches; the templates they clone (a picker's swatch, a texture entry,
        // a preview quad) are hidden.
        s.materialEditor.colorPickers = new ColorPickerWidget[2];
        // Two pickers, each with a hidden ColorWidget child as its swatch template.
        for (int i = 0; i < 2; ++i)
        {
            ColorPickerWidget picker = Child("ColorPicker" + i, s.materialEditor.transform).gameObject.AddComponent<ColorPickerWidget>();
            picker.colorWidget = Child("Color", picker.transform).gameObject.AddComponent<ColorWidget>();
            picker.colorWidget.gameObject.SetActive(false);
            s.materialEditor.colorPickers[i] = picker;
        }
        s.texturePicker.widget = Child("TextureEntry", s.texturePicker.transform).gameObject.AddComponent<TexturePickerWidget>();
        s.texturePicker.widget.gameObject.SetActive(false);
        s.tilePreview.tile = Child("Tile", s.tilePreview.transform).gameObject.AddComponent<PreviewCameraTile>();
        s.tilePreview.tile.gameObject.SetActive(false);
        // One widget per EnhancementMode value, in GetValues order, each with its mode set to
        // match.
        ModData.EnhancementMode[] modes = (ModData.EnhancementMode[])Enum.GetValues(typeof(ModData.EnhancementMode));
        s.sceneConfig.modeWidgets = new EnhancementModeWidget[modes.Length];
        for (int i = 0; i < modes.Length; ++i)
        {
            s.sceneConfig.modeWidgets[i] = Child(modes[i].ToString(), s.sceneConfig.transform).gameObject.AddComponent<EnhancementModeWidget>();
            s.sceneConfig.modeWidgets[i].mode = modes[i];
        }
        // The tile editor gets four colour swatches, Color0 to Color3.
        s.tileEditor.colorWidgets = new EditorColorWidget[4];
        for (int i = 0; i < 4; ++i)
        {
            s.tileEditor.colorWidgets[i] = Child("Color" + i, s.tileEditor.transform).gameObject.AddComponent<EditorColorWidget>();
        }
    }

    // The game options dialog's checkboxes, the enhancements dialog's closing as the other dialogs
    // close, and the rewind widget's frame slider and preview.
    static void BuildMenuParts(Scene s)
    {
        // One checkbox per game option under the game options dialog, which Build creates before
        // this call.
        foreach (GameOptionsCheckbox.OptionType type in Enum.GetValues(typeof(GameOptionsCheckbox.OptionType)))
        {
            Child(type.ToString(), s.menu.gameSpecificDialog.transform).gameObject.AddComponent<GameOptionsCheckbox>().optionType = type;
        }
        s.enhancementOverlay.gameObject.AddComponent<BasicOverlay>();
        s.widgetManager.rewindWidget = Child("RewindWidget", s.widgetManager.transform).gameObject;
        // The slider and preview are children of the rewind widget, so they show and hide with it.
        s.widgetManager.rewindSlider = Child("RewindSlider", s.widgetManager.rewindWidget.transform).gameObject.AddComponent<Slider>();
        s.widgetManager.rewindPreview = Child("RewindPreview", s.widgetManager.rewindWidget.transform).gameObject.AddComponent<RawImage>();
    }

    // The Edit menu's sample sub-menu and its tools. The tools close like dialogs; the tile preview's
    // controls choose the layer (the numbers GetTiles takes), the scan-line mode and sprite accumulation.
    static void BuildEditMenu(Scene s)
    {
        // Ten AudioSample entries, reached only as a sub-menu.
        MainMenuMenu samples = Menu("AudioSamples", s.menu.transform, Repeat(MainMenuMenuEntry.EntryAction.AudioSample, 10));
        // Index 1 of the Edit menu is the None placeholder after AudioCapture, so the samples hang
        // from it.
        s.menu.menus[3].entries[1].attachedSubMenu = samples;
        // The same array as the sub-menu's entries, not a copy.
        s.modAudioManager.sampleEntries = samples.entries;

        foreach (Component tool in new Component[] { s.materialEditor, s.sceneConfig, s.tileEditor, s.zOverlay })
        {
            tool.gameObject.AddComponent<BasicOverlay>();
        }
        // Shared left the material editor active; it is switched off here so it starts hidden like
        // the other tools.
        s.materialEditor.gameObject.SetActive(false);
        s.modUIManager.zPositionOverlay = s.zOverlay.gameObject;
        s.modUIManager.sceneConfig = s.sceneConfig.gameObject;
        s.modUIManager.tileEditor = s.tileEditor.gameObject;
        // The menu's parent is the canvas, so TilePreview is a sibling of the menu, and it starts
        // hidden.
        s.modUIManager.tilePreview = Child("TilePreview", s.menu.transform.parent).gameObject;
        s.modUIManager.tilePreview.SetActive(false);
        // Layer0 to Layer6 call ShowLayer with their index, and LineMode0 to LineMode2 call
        // SetupCaptureScanline with theirs.
        s.previewLayers = Toggles(s.modUIManager.tilePreview.transform, "Layer", 7, s.modUIManager.ShowLayer);
        s.previewLines = Toggles(s.modUIManager.tilePreview.transform, "LineMode", 3, s.tilePreview.SetupCaptureScanline);
        s.spriteAcc = Child("SpriteAcc", s.modUIManager.tilePreview.transform).gameObject.AddComponent<Toggle>();
        // The toggle's state goes straight to SetSpriteAcc, both on and off, unlike the choice
        // toggles above.
        s.spriteAcc.onValueChanged.AddListener(s.ui.SetSpriteAcc);
    }

    // Toggles of one choice: the one switched on calls choose with its number.
    static Toggle[] Toggles(Transform parent, string name, int count, Action<int> choose)
    {
        Toggle[] toggles = new Toggle[count];
        for (int i = 0; i < count; ++i)
        {
            // Each pass copies i, because a lambda capturing the loop variable itself would see
            // count after the loop ends.
            int n = i;
            toggles[i] = Child(name + i, parent).gameObject.AddComponent<Toggle>();
            // Only switching a toggle on calls choose; switching it off is ignored. Example:
            // Layer3 on calls ShowLayer(3).
            toggles[i].onValueChanged.AddListener(on => { if (on) choose(n); });
        }
        return toggles;
    }

    // The slot overlay's cell templates are entries of their grids.
    static void BuildSlotGrids(Scene s)
    {
        s.slotOverlay.saveSlotControls = Child("SlotGrid", s.slotOverlay.transform).gameObject.AddComponent<GridScrollViewControls>();
        s.slotOverlay.favoritesControls = Child("FavoriteGrid", s.slotOverlay.transform).gameObject.AddComponent<GridScrollViewControls>();
        // The slot cell template is an entry of the save grid, and the locked cell template an
        // entry of the favourites grid.
        s.slotOverlay.widget = SlotCell("SlotCell", s.slotOverlay.saveSlotControls);
        s.slotOverlay.widgetLocked = SlotCell("FavoriteCell", s.slotOverlay.favoritesControls);
    }

    static SaveStateSlotWidget SlotCell(string name, GridScrollViewControls grid)
    {
        SaveStateSlotWidget cell = Child(name, grid.transform).gameObject.AddComponent<SaveStateSlotWidget>();
        // The grid entry sits on the cell's own object and is linked to its grid; the
        // RectTransform cast holds because Child creates it.
        cell.scrollEntry = cell.gameObject.AddComponent<GridScrollViewControlEntry>();
        cell.scrollEntry.controls = grid;
        cell.scrollEntry.rect = (RectTransform)cell.transform;
        return cell;
    }

    static T Overlay<T>(string name, Transform parent, bool isShared = false) where T : Component
    {
        T overlay = Child(name, parent).gameObject.AddComponent<T>();
        overlay.gameObject.SetActive(false);
        // Only overlays passed true are registered, and only under exactly T.
        if (isShared)
        {
            shared[typeof(T)] = overlay;
        }
        return overlay;
    }

    static T Shared<T>(string name, Transform parent) where T : Component
    {
        return Shared<T>(Child(name, parent).gameObject);
    }

    static T Shared<T>(GameObject go) where T : Component
    {
        // A second Shared call for the same type replaces the registration, so fields filled
        // afterwards get the later component.
        T c = go.AddComponent<T>();
        shared[typeof(T)] = c;
        return c;
    }

    public static Transform Child(string name, Transform parent)
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        // Passing false keeps the child's local position, rotation and scale instead of adjusting
        // them to keep its world placement.
        go.transform.SetParent(parent, false);
        return go.transform;
    }

    // Gives every unset public field of an engine or project type an object, as the scene would.
    static void Fill(Component c, int depth)
    {
        // Only public instance fields are considered; properties and private fields are left
        // alone.
        foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            object value = f.GetValue(c);
            // Unity objects are tested with their own != operator, so a destroyed object counts as
            // unset. Other values are unset only when null, so ints, bools and existing lists are
            // skipped. attachedSubMenu is never filled; Make's ancestor search would set it to the
            // menu that holds the entry.
            if ((value is UnityEngine.Object obj ? obj != null : value != null) || f.Name == "attachedSubMenu")
            {
                continue;
            }
            // Make returns null for types it has no branch for, such as string or plain classes,
            // and the field is then left null.
            value = Make(f.FieldType, f.Name, c.transform, depth);
            if (value != null)
            {
                f.SetValue(c, value);
            }
        }
    }

    static object Make(Type t, string name, Transform parent, int depth)
    {
        // The shared map is checked first, so a registered type always wins over an ancestor or a
        // new object.
        if (shared.TryGetValue(t, out Component sharedComponent))
        {
            return sharedComponent;
        }
        // GameObject and Transform fields get a new child named after the field, under the object
        // that owns the field.
        if (t == typeof(GameObject))
        {
            return Child(name, parent).gameObject;
        }
        if (t == typeof(Transform) || t == typeof(RectTransform))
        {
            return Child(name, parent);
        }
        // Asset fields get minimal assets: a 1×1 sprite, a one-sample mono clip at 48000 Hz, an
        // Unlit/Texture material and a 1×1 texture.
        if (t == typeof(Sprite))
        {
            return Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
        }
        if (t == typeof(AudioClip))
        {
            return AudioClip.Create(name, 1, 1, 48000, false);
        }
        if (t == typeof(Material))
        {
            return new Material(Shader.Find("Unlit/Texture"));
        }
        if (t == typeof(Texture) || t == typeof(Texture2D))
        {
            return new Texture2D(1, 1);
        }
        // Arrays of components start empty, not null; arrays of any other element type fall
        // through to null.
        if (t.IsArray && typeof(Component).IsAssignableFrom(t.GetElementType()))
        {
            return Array.CreateInstance(t.GetElementType(), 0);
        }
        // depth counts nested Fill calls, because a component made here is filled in turn. From
        // depth 8 on, component fields are left null, which ends chains of components that need
        // further components.
        if (typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && depth < 8)
        {
            // GetComponentInParent searches the owner's own object first, then its ancestors,
            // inactive ones included, and a match is reused instead of making a new object.
            Component ancestor = parent.GetComponentInParent(t, true);
            if (ancestor != null)
            {
                return ancestor;
            }
            // Otherwise the component goes on a new child named after the field and is filled
            // itself, one level deeper.
            Component c = Child(name, parent).gameObject.AddComponent(t);
            Fill(c, depth + 1);
            return c;
        }
        // Unregistered abstract component types, and types that match no branch, give null.
        return null;
    }
}
