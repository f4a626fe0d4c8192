/*
 * Tests the emulator's main menu by feeding a TestScene key presses frame by frame, then checking
 * which menus, overlays, dialogs and settings are active. The helpers build scenes in stages:
 * Started closes the welcome, Playing also loads a ROM, and ToMenu returns to the menu from a
 * running game. Relaunch quits and builds a new scene on the same data folder, so settings written
 * by one launch can be checked in the next. ReadSettings deserializes the saved file directly. Row
 * and Text find a binding row in the input overlay by game input and slot.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using K = UnityEngine.KeyCode;
using GI = ZInputSystem.GameInput;

public class MenuTests
{
    // Each key pressed for one frame, then released for one.
    internal static void Press(TestScene t, params K[] keys)
    {
        foreach (K key in keys)
        {
            t.Frames(1, key);
            // The empty frame separates presses, so a repeated key such as three LeftArrows counts
            // as three presses rather than one held key.
            t.Frames(1);
        }
    }

    // Started, the first-launch welcome closed and the menu's input pause over.
    static TestScene Started()
    {
        TestScene t = new TestScene();
        // One frame lets the fresh scene show its first-launch dialogs before Escape closes the
        // welcome.
        t.Frames(1);
        Press(t, K.Escape);
        // Eight frames wait out the menu's input pause; ToMenu waits the same count after
        // reopening the menu.
        t.Frames(8);
        return t;
    }

    static TestScene Playing()
    {
        TestScene t = Started();
        t.LoadRom(Roms.Image());
        // Five frames after loading let the executor run before a test opens the menu over it.
        t.Frames(5);
        return t;
    }

    static void ToMenu(TestScene t)
    {
        Press(t, K.Escape);
        t.Frames(8);
    }

    static SceneBuilder.Scene Relaunch(TestScene t) // on the same data folder
    {
        // Quit ends the current run and writes the settings file, as the settings test checks,
        // before the new scene reads it.
        EngineRunner.Quit();
        SceneBuilder.Scene s = SceneBuilder.Build(Path.Combine(t.folder, "data"));
        s.menu.gameToLoad = "";
        return s;
    }

    static MainMenuManager.MainMenuSettings ReadSettings(TestScene t)
    {
        // Reads the same szsnes_ui.data the menu saves, and opens it again on each call, so
        // consecutive calls see whatever was written in between.
        using (FileStream f = File.OpenRead(Path.Combine(t.folder, "data", "szsnes_ui.data")))
            return (MainMenuManager.MainMenuSettings)new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Deserialize(f);
    }

    static UIInputEntry Row(InputOverlay o, GI input, int slot)
    {
        // Global entries are searched before controller entries; First throws when no row matches,
        // which fails the test at that point.
        return o.globalInputEntries.Concat(o.controllerInputEntries).First(e => e.gameInput == input && e.slot == slot);
    }

    /// <summary>
    /// The label shown for one binding, such as "X" for slot 0 of A or "-" for an empty slot.
    /// </summary>
    static string Text(InputOverlay o, GI input, int slot) => Row(o, input, slot).text.text;

    // Config, then its first entry.
    static InputOverlay OpenInput(TestScene t)
    {
        Press(t, K.RightArrow, K.Return);
        // Failing here makes a broken key path show up in the helper rather than in a later check.
        Assert.True(t.scene.inputOverlay.gameObject.activeSelf);
        return t.scene.inputOverlay;
    }

    [Fact]
    public void LeftAndRightMoveBetweenEntriesAndIntoSubMenus()
    {
        using (TestScene t = Started())
        {
            MainMenuManager m = t.scene.menu;
            Press(t, K.RightArrow);
            // From entry 1 (Game), one RightArrow shows menu 2 and hides menu 1, and edit mode
            // stays off.
            Assert.True(m.menus[2].gameObject.activeSelf && m.entries[2].highlight.activeSelf && !m.menus[1].gameObject.activeSelf && !t.scene.ui.inEditMenu);
            // Three LeftArrows from entry 2 go to 1, then 0, then wrap to entry 3, whose menu sets
            // inEditMenu.
            Press(t, K.LeftArrow, K.LeftArrow, K.LeftArrow);
            Assert.True(m.menus[3].gameObject.activeSelf && t.scene.ui.inEditMenu);
            // Back to Game, down to the cheat favourites: the sub-menu opens without the focus.
            Press(t, K.RightArrow, K.RightArrow, K.DownArrow, K.DownArrow, K.DownArrow, K.DownArrow);
            // Two RightArrows from entry 3 wrap to 0 and then reach 1, and four DownArrows move
            // from entry 0 to entry 4 of the Game menu.
            MainMenuMenu cheats = m.menus[1].entries[4].attachedSubMenu;
            Assert.True(cheats.gameObject.activeSelf && !cheats.IsMenuActive());
            Press(t, K.RightArrow, K.DownArrow);
            // RightArrow moves focus into the sub-menu and DownArrow to its entry 1, while the
            // parent entry keeps its highlight.
            Assert.True(cheats.IsMenuActive() && cheats.entries[1].highlight.activeSelf && m.menus[1].entries[4].highlight.activeSelf);
            Press(t, K.LeftArrow);
            Assert.True(!cheats.IsMenuActive() && m.menus[1].gameObject.activeSelf);
            Press(t, K.RightArrow, K.RightArrow);
            // Leaving the Game menu sideways also hides its attached sub-menu.
            Assert.True(m.menus[2].gameObject.activeSelf && !cheats.gameObject.activeSelf);
            // A click on a top-level entry switches menus the same way the arrow keys do.
            m.entries[0].OnClick();
            Assert.True(m.menus[0].gameObject.activeSelf && !m.menus[2].gameObject.activeSelf);
        }
    }

    [Theory]
    [InlineData(K.Escape)]
    [InlineData(K.F1)]
    public void EscapeOrRunReturnsToTheRunningGame(K key)
    {
        using (TestScene t = Playing())
        {
            ToMenu(t);
            Assert.True(t.scene.menu.gameObject.activeSelf && !t.scene.executor.IsExecuting());
            Press(t, key);
            // Escape and F1 both close the menu and resume the executor that ToMenu paused.
            Assert.True(!t.scene.menu.gameObject.activeSelf && t.scene.executor.IsExecuting());
        }
    }

    [Fact]
    public void GameMenuContinuesResetsAndExits()
    {
        using (TestScene t = Playing())
        {
            ToMenu(t);
            // Down and Return on the Game menu continues the game.
            Press(t, K.DownArrow, K.Return);
            Assert.True(t.scene.executor.IsExecuting() && !t.scene.menu.gameObject.activeSelf);
            int before = t.scene.executor.GetFrameNo();
            ToMenu(t);
            // The same keys now act on the next entry, reset, so the menu keeps its cursor between
            // openings.
            Press(t, K.DownArrow, K.Return);
            // A reset restarts the frame count, so it ends below the earlier value even though
            // frames ran in between.
            Assert.True(t.scene.executor.IsExecuting() && t.scene.executor.GetFrameNo() < before);
            ToMenu(t);
            Press(t, K.DownArrow, K.DownArrow, K.DownArrow);
            // Moving onto the exit entry alone does not quit; only Return on it sets
            // QuitRequested.
            Assert.False(EngineRunner.QuitRequested);
            Press(t, K.Return);
            Assert.True(EngineRunner.QuitRequested);
        }
    }

    [Fact]
    public void WindowEntrySwitchesBetweenWindowedAndFullScreen()
    {
        using (TestScene t = Started())
        {
            bool wasFull = Screen.fullScreen;
            // The third entry of the Config menu toggles the window mode.
            Press(t, K.RightArrow, K.DownArrow, K.DownArrow, K.Return);
            Assert.Equal(!wasFull, Screen.fullScreen);
            // The icon shows the next action: in full screen it offers windowed, and in a window
            // it offers full screen.
            Assert.Same(Screen.fullScreen ? t.scene.menu.toWindowedIcon : t.scene.menu.toFullScreenIcon, t.scene.menu.windowedIcon.sprite);
            Press(t, K.Return);
            Assert.Equal(wasFull, Screen.fullScreen);
        }
    }

    // The key that answers a dialog does not also act on the menu behind it.
    [Theory]
    [InlineData(K.Return, false, true)]
    [InlineData(K.Escape, false, false)]
    [InlineData(K.None, true, true)]
    [InlineData(K.None, false, false)]
    public void YesNoDialogIsAnsweredByKeyOrClick(K key, bool clickYes, bool accepted)
    {
        using (TestScene t = Started())
        {
            bool called = false;
            // The callback only sets a local flag, so the test can see whether the dialog was
            // accepted.
            t.scene.menu.ShowBasicDialogYesNo("Q", "Sure?", () => called = true);
            t.Frames(1);
            // Button 1 reads NO and button 2 YES; per the test data, Return accepts and Escape
            // declines.
            Assert.Equal("NO YES", t.scene.dialog.button1Text.text + " " + t.scene.dialog.button2Text.text);
            if (key != K.None)
                Press(t, key);
            else if (clickYes)
                t.scene.dialog.OnAccept();
            else
                t.scene.dialog.OnClose();
            Assert.False(t.scene.dialog.gameObject.activeSelf);
            Assert.Equal(accepted, called);
            // Whichever way the dialog is answered, it leaves nothing on the menu's overlays.
            Assert.Empty(t.scene.menu.overlays);
        }
    }

    [Fact]
    public void OkDialogClosesOnReturn()
    {
        using (TestScene t = Started())
        {
            t.scene.menu.ShowBasicDialog("Error", "Bad");
            // With None, Press runs two frames without a key, letting the dialog lay out before
            // its buttons are checked.
            Press(t, K.None);
            Assert.True(t.scene.dialog.button1Text.text == "OK" && !t.scene.dialog.button2.activeSelf);
            Press(t, K.Return);
            Assert.False(t.scene.dialog.gameObject.activeSelf);
        }
    }

    // With swapAcceptCancel, B (Z) accepts and A (X) cancels.
    [Fact]
    public void SwapAcceptCancelSwapsTheFaceButtons()
    {
        using (TestScene t = Started())
        {
            t.scene.menu.mainMenuSettings.swapAcceptCancel = true;
            bool called = false;
            t.scene.menu.ShowBasicDialogYesNo("Q", "Sure?", () => called = true);
            t.Frames(1);
            // X, which normally accepts, now closes the dialog without running the callback.
            Press(t, K.X);
            Assert.False(t.scene.dialog.gameObject.activeSelf || called);
            t.scene.menu.ShowBasicDialogYesNo("Q", "Sure?", () => called = true);
            Press(t, K.Z);
            Assert.True(called);
        }
    }

    [Fact]
    public void WelcomeOnFirstLaunchOnlyAndSupportOnTheTenth()
    {
        using (TestScene t = new TestScene())
        {
            t.Frames(1);
            // On a fresh data folder the first frame shows the welcome and enhancement dialogs
            // together, but not the support notice.
            Assert.True(t.scene.menu.welcomeDialog.activeSelf && t.scene.menu.enhancementDialog.activeSelf && !t.scene.menu.supportUs.activeSelf);
            // Launches 2 to 10 each relaunch on the same folder, so the launch count carries over
            // and only the tenth shows supportUs.
            for (int launch = 2; launch <= 10; ++launch)
            {
                SceneBuilder.Scene s = Relaunch(t);
                t.Frames(1);
                Assert.False(s.menu.welcomeDialog.activeSelf || s.menu.enhancementDialog.activeSelf);
                Assert.Equal(launch == 10, s.menu.supportUs.activeSelf);
            }
        }
    }

    [Theory]
    [InlineData("Mac,1.0\nWindows,v2.5b\n", true)]
    [InlineData("Mac,9.0\nWindows,1.0\n", false)]
    public void NewVersionNoticeShowsForANewerVersionOfThisPlatform(string versionFile, bool shows)
    {
        // A random port from 20000 to 39999 makes a clash with another listener less likely;
        // served counts the answered requests.
        int port = 20000 + new System.Random().Next(20000), served = 0;
        using (HttpListener server = new HttpListener { Prefixes = { "http://127.0.0.1:" + port + "/" } })
        {
            server.Start();
            // BeginGetContext is called once, so only one request is answered, and the test later
            // requires exactly one.
            server.BeginGetContext(r =>
            {
                HttpListenerContext c = server.EndGetContext(r);
                // Any path other than /version.txt gets an empty body.
                byte[] body = System.Text.Encoding.UTF8.GetBytes(c.Request.Url.AbsolutePath == "/version.txt" ? versionFile : "");
                c.Response.OutputStream.Write(body, 0, body.Length);
                c.Response.Close();
                Interlocked.Increment(ref served);
            }, null);
            // EMU_WEB_BASE points the menu's version check at this local server.
            Environment.SetEnvironmentVariable("EMU_WEB_BASE", "http://127.0.0.1:" + port);
            System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
            // A comma decimal separator does not change how the versions read.
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                using (TestScene t = new TestScene())
                {
                    // Polls up to 200 frames with 5 ms sleeps and stops early once the notice
                    // shows; when no notice is due, all 200 run.
                    for (int i = 0; i < 200 && !t.scene.menu.newVersion.activeSelf; ++i, Thread.Sleep(5))
                        t.Frames(1);
                    Assert.Equal(1, served);
                    Assert.Equal(shows, t.scene.menu.newVersion.activeSelf);
                    // Only the Windows line decides the result: Mac 9.0 shows nothing, while
                    // Windows v2.5b reads as 2.5 despite the prefix, the suffix and the comma
                    // culture.
                    Assert.Equal(shows ? 2.5f : 0f, t.scene.menu.mainMenuSettings.lastVersionChecked);
                }
            }
            finally
            {
                // Culture and environment are process-wide, so they are restored even when an
                // assertion fails, keeping them out of other tests.
                System.Globalization.CultureInfo.CurrentCulture = culture;
                Environment.SetEnvironmentVariable("EMU_WEB_BASE", null);
            }
        }
    }

    [Fact]
    public void SettingsAreWrittenOnGameLoadAndQuitAndReadAtStart()
    {
        using (TestScene t = Started())
        {
            string rom = t.LoadRom(Roms.Image());
            // Loading a game writes the settings at once, with its path as lastLoadedFile and no
            // per-game settings yet.
            Assert.Equal(rom, ReadSettings(t).lastLoadedFile);
            Assert.Null(ReadSettings(t).gameSettings);
            t.scene.menu.GetGameSettings().disEnhanceAudio = true;
            t.scene.menu.mainMenuSettings.swapAcceptCancel = true;
            // Rebinds the first input of the SaveState binding stored under the (SaveState, 0)
            // tuple key.
            t.scene.menu.mainMenuSettings.inputData[(GI.SaveState, 0)].inputs[0].key = K.K;
            // Quit writes the in-memory changes made above.
            EngineRunner.Quit();
            MainMenuManager.MainMenuSettings read = ReadSettings(t);
            Assert.True(read.swapAcceptCancel && read.welcomeDialogShown && read.gameSettings[rom].disEnhanceAudio);
            Assert.Equal(K.K, read.inputData[(GI.SaveState, 0)].inputs[0].key);
            // Save data is keyed by the ROM's file name without extension and here counts one
            // load.
            Assert.Equal(1, read.saveData.data[Path.GetFileNameWithoutExtension(rom)].timesLoaded);

            SceneBuilder.Scene s = Relaunch(t);
            t.Frames(1);
            Assert.True(s.menu.mainMenuSettings.swapAcceptCancel);
            Assert.Equal(K.K, s.menu.mainMenuSettings.inputData[(GI.SaveState, 0)].inputs[0].key);
            // The last loaded file heads the recent-files list after relaunch.
            Assert.Equal(rom, s.menu.mainMenuSettings.lastLoadedFiles[0]);

            // A file that cannot be read gives the defaults and is closed.
            EngineRunner.Quit();
            string file = Path.Combine(t.folder, "data", "szsnes_ui.data");
            // Replaces the file with text that BinaryFormatter cannot read as a settings graph.
            File.WriteAllText(file, "not settings");
            s = SceneBuilder.Build(Path.Combine(t.folder, "data"));
            s.menu.gameToLoad = "";
            t.Frames(1);
            Assert.False(s.menu.mainMenuSettings.swapAcceptCancel);
            // File.Open with no share argument asks for no sharing, so it throws if the menu still
            // holds the file.
            File.Open(file, FileMode.Open).Dispose();
        }
    }

    [Fact]
    public void InputDialogShowsTabsAndRebindsOrClearsWithPressAnyKey()
    {
        using (TestScene t = Started())
        {
            InputOverlay o = OpenInput(t);
            // The overlay opens on tab 1, the first controller, with the global tab hidden.
            Assert.True(o.tabs[1].highlight.activeSelf && !o.tabs[0].highlight.activeSelf && !o.globalInputs.activeSelf);
            Assert.Equal("X|Pad 1 East", Text(o, GI.A, 0) + "|" + Text(o, GI.A, 1));
            // Clicking a row shows the prompt; the next key, K, replaces the binding and hides the
            // prompt.
            Row(o, GI.A, 0).OnClick();
            Assert.True(o.pressAnyPrompt.activeSelf);
            Press(t, K.K);
            Assert.True(Text(o, GI.A, 0) == "K" && !o.pressAnyPrompt.activeSelf);
            Row(o, GI.A, 1).OnClick();
            // Escape during the prompt empties the slot to "-" and controller type None, and the
            // overlay stays open.
            Press(t, K.Escape);
            Assert.Equal("-", Text(o, GI.A, 1));
            Assert.Equal(ZInputSystem.ControllerType.None, t.scene.menu.mainMenuSettings.inputData[(GI.A, 1)].inputs[1].ctrlType);
            Assert.True(o.gameObject.activeSelf);

            o.SetGlobal();
            Assert.True(o.tabs[0].highlight.activeSelf && o.globalInputs.activeSelf && Text(o, GI.SaveState, 0) == "F2");
            o.SetController(1);
            // Controller 1 sits on tab 2, and its A binding starts empty.
            Assert.True(o.tabs[2].highlight.activeSelf && Text(o, GI.A, 0) == "-");
            // With no prompt showing, Escape closes the overlay.
            Press(t, K.Escape);
            Assert.False(o.gameObject.activeSelf);
        }
    }

    // Defaults replace the tab's bindings instead of filling its free slots.
    [Fact]
    public void InputDefaultsReplaceTheTabsBindings()
    {
        using (TestScene t = Started())
        {
            InputOverlay o = OpenInput(t);
            o.SetControllerDefaultsGamepad();
            // Gamepad defaults fill slot 0 and leave slot 1 empty.
            Assert.Equal("Pad 1 DpadUp|-", Text(o, GI.Up, 0) + "|" + Text(o, GI.Up, 1));
            o.SetControllerDefaultsKeyboard();
            Assert.Equal("UpArrow|-", Text(o, GI.Up, 0) + "|" + Text(o, GI.Up, 1));
            // The field's text changes which pad the gamepad defaults name; cleared, it goes back
            // to Pad 1.
            o.inputField.text = "9";
            o.SetControllerDefaultsKeyboardAndGamepad();
            Assert.Equal("UpArrow|Pad 5 DpadUp", Text(o, GI.Up, 0) + "|" + Text(o, GI.Up, 1));
            o.inputField.text = "";
            o.SetControllerDefaultsGamepad();
            Assert.Equal("Pad 1 DpadUp|-", Text(o, GI.Up, 0) + "|" + Text(o, GI.Up, 1));
            o.SetControllerDefaultsKeyboardAndGamepad();
            Assert.Equal("UpArrow|Pad 1 DpadUp", Text(o, GI.Up, 0) + "|" + Text(o, GI.Up, 1));
            o.SetGlobal();
            // Rewind's slot 0 is emptied first, so the global defaults are seen to restore it.
            Row(o, GI.Rewind, 0).OnClick();
            Press(t, K.Escape);
            o.SetGlobalDefaults();
            Assert.Equal("R|-", Text(o, GI.Rewind, 0) + "|" + Text(o, GI.Rewind, 1));
        }
    }

    [Fact]
    public void ReboundKeysDriveTheGameAndTextFieldsTakeNoInput()
    {
        using (TestScene t = Started())
        {
            InputOverlay o = OpenInput(t);
            o.SetGlobal();
            Row(o, GI.SaveState, 0).OnClick();
            // K becomes the save-state key; the second Escape, with no prompt showing, closes the
            // overlay.
            Press(t, K.K, K.Escape);
            Assert.False(o.gameObject.activeSelf);
            t.LoadRom(Roms.Image());
            t.Frames(2);
            // Counts save-state files anywhere under the test folder.
            Func<int> states = () => Directory.GetFiles(t.folder, "*.szst0", SearchOption.AllDirectories).Length;
            // F2 is the old save-state key; the zero count checked below shows it saves nothing
            // now.
            Press(t, K.F2);
            // While an input box is selected the rebound key does not save; once it is deselected,
            // K saves a state.
            ZInputSystem.Instance.OnInputBoxSelected();
            Press(t, K.K);
            Assert.Equal(0, states());
            ZInputSystem.Instance.OnInputBoxDeselected();
            Press(t, K.K);
            Assert.Equal(1, states());
        }
    }

    [Fact]
    public void OptionsAreBoundToTheirSettingsAndListResolutions()
    {
        using (TestScene t = Started())
        {
            MainMenuManager m = t.scene.menu;
            // Set before the overlay opens, so the checkbox is seen to load the current value.
            m.mainMenuSettings.historyWidgetDisabled = true;
            Press(t, K.RightArrow, K.DownArrow, K.Return);
            OptionsOverlay o = t.scene.optionsOverlay;
            OptionsCheckbox[] boxes = o.GetComponentsInChildren<OptionsCheckbox>();
            // One checkbox exists for each OptionType value.
            Assert.Equal(Enum.GetValues(typeof(OptionsCheckbox.OptionType)).Length, boxes.Length);
            Toggle Box(OptionsCheckbox.OptionType type) => boxes.First(b => b.optionType == type).toggle;
            Assert.False(Box(OptionsCheckbox.OptionType.HistoryWidget).isOn);
            Box(OptionsCheckbox.OptionType.HistoryWidget).isOn = true;
            Box(OptionsCheckbox.OptionType.DisableSnow).isOn = true;
            Box(OptionsCheckbox.OptionType.AutoLoadState).isOn = true;
            // The HistoryWidget box is the inverse of historyWidgetDisabled; DisableSnow sets
            // guiEffect to -1 and hides the snow.
            Assert.True(!m.mainMenuSettings.historyWidgetDisabled && m.mainMenuSettings.guiEffect == -1 && !m.guiSnow.activeSelf);

            OptionsSlider game = o.GetComponentsInChildren<OptionsSlider>().First(s => s.optionType == OptionsSlider.OptionType.VolumeGame);
            Assert.Equal(1f, game.slider.value);
            game.slider.value = 0.25f;
            // Volume is stored inverted: slider 0.25 gives gameVolumeInv 0.75 and a source volume
            // of 0.25.
            Assert.True(m.mainMenuSettings.gameVolumeInv == 0.75f && m.gameSource.volume == 0.25f);

            Assert.Equal("1280x720 1366x768 1600x900 1920x1080", string.Join(" ", o.resControl.entries.Select(e => e.text.text)));
            Press(t, K.DownArrow);
            Assert.True(o.resControl.entries[1].highlight.activeSelf);
            // DownArrow moves to resolution entry 1; the click applies 1366x768, which the saved
            // width confirms.
            o.OnResolutionClicked();
            int width = Screen.width;
            // The screen is reset before the assertion, so it is reset even if the check fails.
            Screen.SetResolution(1920, 1080, false);
            Assert.Equal(1366, width);
            Press(t, K.Return);
            Assert.False(o.gameObject.activeSelf);
        }
    }

    [Fact]
    public void EnhancementsOverlayListsTheSupportedGames()
    {
        using (TestScene t = new TestScene())
        {
            t.Frames(1);
            // On a later launch the overlay is first opened from the Config menu.
            SceneBuilder.Scene s = Relaunch(t);
            // The games are added before the new scene's first frame, so the overlay's list is
            // built from them.
            s.enhancementOverlay.version.SupportedEnhancedGames.AddRange(new[] { "Game One", "Game Two" });
            t.Frames(8);
            Press(t, K.RightArrow, K.DownArrow, K.DownArrow, K.DownArrow, K.Return);
            Assert.True(s.enhancementOverlay.gameObject.activeSelf);
            // Only the "(Clone)" texts are list rows, which leaves out the overlay's other texts.
            Assert.Equal("Game One|Game Two", string.Join("|", s.enhancementOverlay.GetComponentsInChildren<TextMeshProUGUI>()
                .Where(x => x.name.EndsWith("(Clone)")).Select(x => x.text)));
        }
    }

    [Fact]
    public void RecentMenuListsTheLoadedGamesAfterARestartAndLoadsOneByKeys()
    {
        using (TestScene t = Started())
        {
            string first = t.LoadRom(Roms.Image(), "first.sfc");
            t.LoadRom(Roms.Image(), "second.sfc");
            SceneBuilder.Scene s = Relaunch(t);
            t.Frames(8);
            // The first two entries are skipped; the rest hold the games newest first, then empty
            // rows up to ten.
            Assert.Equal(new[] { "second.sfc", "first.sfc", "", "", "", "", "", "", "", "" }, s.menu.recentMenu.entries.Skip(2).Select(e => e.text.text));
            // LeftArrow from Game reaches entry 0, the recent menu, and three DownArrows reach
            // index 3, which is first.sfc.
            Press(t, K.LeftArrow, K.DownArrow, K.DownArrow, K.DownArrow, K.Return);
            Assert.Equal(first, s.menu.GetLoadedGameFilename());
            Assert.True(s.menu.gameRunning && !s.menu.gameObject.activeSelf);
        }
    }

    [Fact]
    public void EnhancementsDialogHoldsTheMenuKeysAndClosesByEscape()
    {
        using (TestScene t = Started())
        {
            Press(t, K.RightArrow, K.DownArrow, K.DownArrow, K.DownArrow, K.Return);
            Assert.True(t.scene.enhancementOverlay.gameObject.activeSelf);
            // LeftArrow while the overlay is open does not switch menus, so Config is still shown
            // after Escape closes it.
            Press(t, K.LeftArrow, K.Escape);
            Assert.False(t.scene.enhancementOverlay.gameObject.activeSelf);
            Assert.True(t.scene.menu.menus[2].gameObject.activeSelf);
        }
    }
}
