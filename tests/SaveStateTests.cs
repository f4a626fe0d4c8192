/*
 * These tests drive a whole emulator scene frame by frame. Mark writes one value into work RAM,
 * video memory, sound RAM and the CPU, and AssertMarked reads every one of them back, so a
 * restored state can be told apart from the one that replaced it. The tests cover numbered slots,
 * the last-state file written on leaving a game, favourites, the rewind ring, timed history and
 * files that hold no usable state. Each test first marks, then saves or lets frames run, marks
 * again, and finally loads, checking the hud, the overlay widgets and the files in the game's data
 * folder.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public class SaveStateTests
{
    /// <summary>
    /// This is a shared left-button pointer event with no event system, handed to the widgets'
    /// pointer handlers instead of a real click.
    /// </summary>
    static readonly PointerEventData Click = new PointerEventData(null) { button = PointerEventData.InputButton.Left };

    // Marks work RAM (both banks), VRAM, CGRAM, OAM, a PPU register, sound RAM and the CPU's A.
    static void Mark(MasterExecutor ex, byte v)
    {
        ex.CoreMemoryMap.WriteMem(0x7E1234, v);
        // The second bank gets v + 1, so a swap of the two banks does not go unnoticed;
        // AssertMarked subtracts the one again.
        ex.CoreMemoryMap.WriteMem(0x7F0010, (byte)(v + 1));
        ex.CorePPU.GetPPUMemory()[0x100] = v;
        ex.CorePPU.GetCGMemory()[5] = v;
        ex.CorePPU.GetOAMMemory()[7] = v;
        ex.CorePPU.GetIORegisters()[0x105] = v;
        ex.CPUCoreSPC700.GetSPC700Memory()[0x200] = v;
        // The CPU register is set by reading the whole saved CPU state, changing A and writing it
        // back.
        CPU65c816.SaveState65816 cpu = ex.CPUCore65c816.GetSaveState();
        cpu.A = v;
        ex.CPUCore65c816.SetState(cpu);
    }

    /// <summary>
    /// All eight values are compared in one array, so a failure shows every restored location at
    /// once. A is cast to byte because only its low byte was marked.
    /// </summary>
    static void AssertMarked(MasterExecutor ex, byte v) => Assert.Equal(new[] { v, v, v, v, v, v, v, v }, new[] {
        ex.CoreMemoryMap.ReadMem(0x7E1234), (byte)(ex.CoreMemoryMap.ReadMem(0x7F0010) - 1), ex.CorePPU.GetPPUMemory()[0x100],
        ex.CorePPU.GetCGMemory()[5], ex.CorePPU.GetOAMMemory()[7], ex.CorePPU.GetIORegisters()[0x105],
        ex.CPUCoreSPC700.GetSPC700Memory()[0x200], (byte)ex.CPUCore65c816.GetSaveState().A });

    static void Play(TestScene t, byte v, int frames) { Mark(t.scene.executor, v); t.Frames(frames); }
    static byte Ram(TestScene t) => t.scene.executor.CoreMemoryMap.ReadMem(0x7E1234);
    static string Dir(TestScene t) => Path.Combine(t.folder, "game.data.szsnes");
    static string Hud(TestScene t) => t.scene.hud.text.text;
    /// <summary>
    /// The key is held for one frame and released on the next, so each call is one press.
    /// </summary>
    static void Press(TestScene t, KeyCode key) { t.Frames(1, key); t.Frames(1); }

    /// <summary>
    /// One frame runs before the ROM is loaded and two after it, which lets the scene start and the
    /// game begin executing before the test marks anything.
    /// </summary>
    static TestScene Game(out string rom)
    {
        TestScene t = new TestScene();
        t.Frames(1);
        rom = t.LoadRom(Roms.Image());
        t.Frames(2);
        return t;
    }

    /// <summary>
    /// Only active history widgets are counted, because the false argument leaves hidden children
    /// out.
    /// </summary>
    static HistoryWidget[] Shown(WidgetManager w) => w.historyEntry.transform.parent.GetComponentsInChildren<HistoryWidget>(false);

    /// <summary>
    /// Each grid entry is mapped to the slot widget that contains it, searching inactive parents
    /// too, in the grid's own order.
    /// </summary>
    static List<SaveStateSlotWidget> Cells(GridScrollViewControls grid) =>
        grid.entries.Select(e => (SaveStateSlotWidget)e.GetComponentInParent(typeof(SaveStateSlotWidget), true)).ToList();

    [Fact]
    public void SaveAndLoadKeysRestoreMemoryAndChipsAndReportOnTheHud()
    {
        using TestScene t = Game(out string rom);
        MasterExecutor ex = t.scene.executor;
        Mark(ex, 0x11);
        // F2 saves to the current slot, which is still 0 here; the screenshot returned with the
        // slot data is 128 pixels wide.
        Press(t, KeyCode.F2);
        Assert.Equal("State 0 Saved.", Hud(t));
        (string file, System.DateTime _, Texture2D shot) = t.scene.ui.GetSaveSlotData("0");
        Assert.Equal(Path.Combine(Dir(t), "game.szst0"), file);
        Assert.Equal(128, shot.width);
        // RAM is overwritten with 0x22 and five frames run, so the F4 load must bring back the
        // saved 0x11 in every marked place.
        Play(t, 0x22, 5);
        Press(t, KeyCode.F4);
        Assert.Equal("State 0 Loaded.", Hud(t));
        AssertMarked(ex, 0x11);
    }

    [Theory]
    [InlineData(false, 2, "game.data.szsnes")]
    [InlineData(true, 0, "")]
    public void SlotAndFolderSettingNameTheFileAndAMissingStateIsReported(bool noFolder, int slot, string folder)
    {
        using TestScene t = Game(out _);
        // With noDirectoryForSaves set, the empty folder value puts the state file directly in the
        // test folder instead of the game's data folder.
        t.scene.menu.mainMenuSettings.noDirectoryForSaves = noFolder;
        t.scene.ui.gameSaveData.saveSlot = slot;
        Mark(t.scene.executor, 0x33);
        Press(t, KeyCode.F2);
        Assert.Equal("State " + slot + " Saved.", Hud(t));
        Assert.True(File.Exists(Path.Combine(t.folder, folder, "game.szst" + slot)));
        Mark(t.scene.executor, 0x44);
        Press(t, KeyCode.F4);
        Assert.Equal(0x33, Ram(t));
        // The next slot number has no file, so the load reports it as missing and RAM keeps the
        // value restored from the saved slot.
        t.scene.ui.gameSaveData.saveSlot = slot + 1;
        Press(t, KeyCode.F4);
        Assert.Equal("Save State Not Found.", Hud(t));
        Assert.Equal(0x33, Ram(t));
    }

    [Fact]
    public void LeavingWritesTheLastStateWhichTheLoadListShowsAndLoadLastStateRestores()
    {
        using TestScene t = Game(out string rom);
        Mark(t.scene.executor, 0x11);
        // Leaving the game for the menu writes the last state, game.szst-last.
        Press(t, KeyCode.Escape);
        Assert.True(t.scene.menu.gameObject.activeSelf);
        Assert.True(File.Exists(Path.Combine(Dir(t), "game.szst-last")));
        t.scene.menu.mainMenuSettings.loadPath = t.folder;
        t.scene.loadOverlay.gameObject.SetActive(true);
        // Selecting the first entry of the load list opens the last-state options and its preview
        // image, both taken from that file.
        t.scene.loadOverlay.OnSelected(0);
        Assert.True(t.scene.loadOverlay.lastSaveStateOptions.activeSelf);
        Assert.Equal(128, t.scene.loadOverlay.saveStateImage.texture.width);
        t.scene.loadOverlay.LoadLastState();
        t.Frames(2);
        AssertMarked(t.scene.executor, 0x11);
        Press(t, KeyCode.Escape);
        // Loading the ROM in the ordinary way must not bring back the last state, so RAM differs
        // from 0x11.
        t.scene.menu.LoadGame(rom);
        t.Frames(1);
        Assert.NotEqual(0x11, Ram(t));
    }

    [Fact]
    public void LoadingAnotherRomAndQuittingWriteTheLastStateAndAutoLoadReadsIt()
    {
        using TestScene t = Game(out string rom);
        string last = Path.Combine(Dir(t), "game.szst-last");
        Mark(t.scene.executor, 0x11);
        Press(t, KeyCode.Escape);
        // The file is deleted so that only the switch to another ROM can create it again.
        File.Delete(last);
        t.LoadRom(Roms.Image(title: "OTHER"), "other.sfc");
        Assert.True(File.Exists(last));
        Mark(t.scene.executor, 0x22);
        // Quitting writes the last state of the ROM that is running, which here is the other one.
        EngineRunner.Quit();
        Assert.True(File.Exists(Path.Combine(t.folder, "other.data.szsnes", "other.szst-last")));
        using (TestScene second = new TestScene())
        {
            // With autoLoadLastSaveState set before the first frame, each ROM loaded in the fresh
            // scene is restored from its own last-state file: 0x11 for the first ROM and 0x22 for
            // the other.
            second.scene.menu.mainMenuSettings.autoLoadLastSaveState = true;
            second.Frames(1);
            second.scene.menu.LoadGame(rom);
            second.Frames(1);
            Assert.Equal(0x11, Ram(second));
            Press(second, KeyCode.Escape);
            second.scene.menu.LoadGame(Path.Combine(t.folder, "other.sfc"));
            second.Frames(1);
            Assert.Equal(0x22, Ram(second));
        }
    }

    [Fact]
    public void SlotOverlayListsSlotsToTheFirstEmptyAndChoosesByKeysAndPointer()
    {
        using TestScene t = Game(out _);
        SaveStateSelectOverlay o = t.scene.slotOverlay;
        // Slots 0 and 1 get saved states; F3 then opens the slot overlay and puts the emulator in
        // the slot-select state.
        Press(t, KeyCode.F2);
        t.scene.ui.gameSaveData.saveSlot = 1;
        Press(t, KeyCode.F2);
        Press(t, KeyCode.F3);
        Assert.True(o.gameObject.activeSelf);
        Assert.Equal(EmuUIInterface.EmuState.SaveStateSelect, t.scene.ui.emuState);
        List<SaveStateSlotWidget> cells = Cells(o.saveSlotControls);
        // The list runs up to the first empty slot, so two saved slots give three cells, the last
        // of them "New Slot". The current slot, 1, starts out both selected and highlighted.
        Assert.Equal(3, cells.Count);
        Assert.StartsWith("0 - ", cells[0].text.text);
        Assert.Equal("New Slot", cells[2].text.text);
        Assert.Equal(128, cells[1].image.texture.width);
        Assert.True(cells[1].selected.activeSelf);
        Assert.True(o.saveSlotControls.entries[1].highlight.activeSelf);
        // RightArrow moves the highlight to the next cell and Return chooses it, which closes the
        // overlay and sets the slot.
        Press(t, KeyCode.RightArrow);
        Assert.True(o.saveSlotControls.entries[2].highlight.activeSelf);
        Press(t, KeyCode.Return);
        Assert.False(o.gameObject.activeSelf);
        Assert.Equal(2, t.scene.ui.gameSaveData.saveSlot);
        Assert.Equal("State 2 Selected.", Hud(t));

        Press(t, KeyCode.F3);
        cells = Cells(o.saveSlotControls);
        // With the pointer, entering a cell highlights it and pressing it chooses the slot and
        // closes the overlay.
        o.saveSlotControls.entries[0].OnPointerEnter(Click);
        Assert.True(o.saveSlotControls.entries[0].highlight.activeSelf);
        cells[0].OnPointerDown(Click);
        Assert.Equal(0, t.scene.ui.gameSaveData.saveSlot);
        Assert.False(o.gameObject.activeSelf);
    }

    [Fact]
    public void FavouriteIsCopiedRefusedLoadedAndDeletedOnDisk()
    {
        using TestScene t = Game(out _);
        SaveStateSelectOverlay o = t.scene.slotOverlay;
        BasicOverlay dialog = t.scene.dialog;
        string fav = Path.Combine(Dir(t), "game.boss.v2.bookmark-szst");
        Press(t, KeyCode.F3);
        // Nothing has been saved yet, so copying the current slot to favourites fails with an
        // error dialog and no name prompt.
        o.CopyToLocked();
        Assert.Equal("Error", dialog.title.text);
        Assert.False(o.enterFavoriteName.gameObject.activeSelf);
        dialog.OnClose();
        Press(t, KeyCode.Escape);

        Mark(t.scene.executor, 0x11);
        Press(t, KeyCode.F2);
        Press(t, KeyCode.F3);
        o.CopyToLocked();
        Assert.True(o.enterFavoriteName.gameObject.activeSelf);
        // An empty name is refused with "Set Name" before any file is written.
        o.lockedInputField.text = "";
        o.enterFavoriteName.OnAccept();
        Assert.Equal("Set Name", dialog.title.text);
        dialog.OnClose();
        o.CopyToLocked();
        // The given name, dots included, goes between the game name and the bookmark extension of
        // the file.
        o.lockedInputField.text = "boss.v2";
        o.enterFavoriteName.OnAccept();
        Assert.True(File.Exists(fav));
        Assert.Equal("boss.v2", Cells(o.favoritesControls).Single().text.text);
        // The field still holds the same name, so a second accept hits the existing file and is
        // refused.
        o.CopyToLocked();
        o.enterFavoriteName.OnAccept();
        Assert.Equal("Already Exists", dialog.title.text);
        dialog.OnClose();

        // Hovering the favourites grid moves the focus to it; a click asks before loading.
        t.Frames(1);
        o.favoritesControls.entries[0].OnPointerEnter(Click);
        t.Frames(1);
        Assert.True(o.favoritesControls.entries[0].highlight.activeSelf);
        Mark(t.scene.executor, 0x22);
        // The click only asks first: RAM stays 0x22 until the dialog is accepted, and then it
        // holds the favourite's 0x11.
        Cells(o.favoritesControls)[0].OnPointerDown(Click);
        Assert.Equal("Load State?", dialog.title.text);
        Assert.Equal(0x22, Ram(t));
        dialog.OnAccept();
        Assert.Equal(0x11, Ram(t));
        t.Frames(1);
        Assert.False(o.gameObject.activeSelf);

        Press(t, KeyCode.F3);
        // Q moves the focus to the favourites grid, and the existing entry becomes highlighted.
        Press(t, KeyCode.Q);
        Assert.True(o.favoritesControls.entries[0].highlight.activeSelf);
        // The delete is confirmed through the dialog, which removes both the file and the grid
        // entry.
        o.DeleteFavorite();
        dialog.OnAccept();
        Assert.False(File.Exists(fav));
        Assert.Empty(o.favoritesControls.entries);
    }

    [Fact]
    public void HoldingRewindStepsBackThroughTheRingToAnEarlierFrame()
    {
        using TestScene t = Game(out _);
        MasterExecutor ex = t.scene.executor;
        Play(t, 0x11, 30);
        Play(t, 0x22, 30);
        int stored = ex.GetNumRewindFrames();
        // After 60 frames of play the ring holds between seven and nine states.
        Assert.InRange(stored, 7, 9);
        // Holding R for six frames steps back two states, and both were stored after the 0x22
        // mark, so RAM has not changed yet.
        t.Frames(6, KeyCode.R);
        Assert.Equal(0x22, Ram(t));
        Assert.Equal(stored - 2, ex.GetNumRewindFrames());
        // Rewinding goes on one frame at a time until an older state from before the mark appears,
        // with the count as a guard against an endless loop; states remain afterwards.
        while (Ram(t) == 0x22 && ex.GetNumRewindFrames() > 0)
        {
            t.Frames(1, KeyCode.R);
        }
        Assert.Equal(0x11, Ram(t));
        Assert.True(ex.GetNumRewindFrames() > 0);
    }

    [Fact]
    public void RewindFramePreviewsAndLoadsAndAPausedGameStepsBothWays()
    {
        using TestScene t = Game(out _);
        MasterExecutor ex = t.scene.executor;
        byte initial = Ram(t);
        Play(t, 0x11, 30);
        Play(t, 0x22, 30);
        int stored = ex.GetNumRewindFrames();
        // Fetching a preview neither loads it nor removes anything from the ring.
        Assert.Equal(128, t.scene.ui.GetRewindPreviewFrame(stored - 1).width);
        Assert.Equal(0x22, Ram(t));
        Assert.Equal(stored, ex.GetNumRewindFrames());
        // The second oldest state: one older state is left to step back to.
        t.scene.ui.LoadRewindFrame(stored - 2);
        Assert.Equal(0x11, Ram(t));
        Assert.Equal(1, ex.GetNumRewindFrames());

        ex.PauseGame();
        // While the game is paused, frames run without advancing the frame number, and one forward
        // step adds exactly one.
        int frame = ex.GetFrameNo();
        t.Frames(3);
        Assert.Equal(frame, ex.GetFrameNo());
        ex.StepFrameForward();
        t.Frames(3);
        Assert.Equal(frame + 1, ex.GetFrameNo());
        // Stepping backward loads the one ring state that is left, captured before the 0x11 mark,
        // so RAM shows its starting value and the ring is empty.
        ex.StepFrameBackward();
        Assert.Equal(initial, Ram(t));
        Assert.Equal(0, ex.GetNumRewindFrames());
        Mark(ex, 0x44);
        // With the ring empty, a further backward step changes nothing, so the later 0x44 mark
        // stays.
        ex.StepFrameBackward();
        Assert.Equal(0x44, Ram(t));
    }

    [Fact]
    public void TheRingKeepsOnlyTheNewestStates()
    {
        using TestScene t = new TestScene();
        t.Frames(1);
        // The ring size is set before the ROM is loaded, so this game keeps at most four states.
        t.scene.menu.mainMenuSettings.numRewindFrames = 4;
        t.LoadRom(Roms.Image());
        Play(t, 0x11, 60);
        Play(t, 0x22, 40);
        Assert.Equal(4, t.scene.executor.GetNumRewindFrames());
        // All four kept states date from after the 0x22 mark, which was followed by 40 frames, so
        // once the ring is used up RAM still holds 0x22; the older 0x11 states were dropped. The
        // loop is capped at 30 frames.
        for (int i = 0; i < 30 && t.scene.executor.GetNumRewindFrames() > 0; ++i)
        {
            t.Frames(1, KeyCode.R);
        }
        Assert.Equal(0, t.scene.executor.GetNumRewindFrames());
        Assert.Equal(0x22, Ram(t));
    }

    [Fact]
    public void HistoryKeepsAStateEveryTwentySecondsWritesItWithTheLastStateAndAClickLoadsIt()
    {
        using TestScene t = Game(out string rom);
        float elapsed = 0;
        Play(t, 0x11, 1190);
        // There is no history entry after 1190 frames. After 1205 frames there is one group
        // holding one state, and elapsed reads between 20 and 20.3 seconds.
        Assert.Empty(t.scene.ui.GetHistorySaveSlots(ref elapsed));
        t.Frames(15);
        List<List<EmuUIInterface.MemoryState>> groups = t.scene.ui.GetHistorySaveSlots(ref elapsed);
        Assert.Single(Assert.Single(groups));
        Assert.InRange(elapsed, 20f, 20.3f);
        // The history entry holds 0x11 because it was captured before this mark. Leaving writes
        // game.szhistory next to the last state and shows one history widget.
        Mark(t.scene.executor, 0x22);
        Press(t, KeyCode.Escape);
        Assert.True(File.Exists(Path.Combine(Dir(t), "game.szhistory")));
        Assert.Single(Shown(t.scene.widgetManager));

        using (TestScene second = new TestScene())
        {
            second.Frames(1);
            second.scene.menu.LoadGame(rom);
            second.Frames(2);
            // In a fresh scene, loading the ROM reads the history file back.
            Assert.Single(Assert.Single(second.scene.ui.GetHistorySaveSlots(ref elapsed)));
            WidgetManager widgets = second.scene.widgetManager;
            Press(second, KeyCode.Escape);
            HistoryWidget entry = Assert.Single(Shown(widgets));
            // Hovering over the entry shows a 128-pixel preview with its age. Pressing it hides
            // the preview and loads the stored 0x11.
            entry.OnPointerEnter(Click);
            Assert.True(widgets.historyPreview.gameObject.activeSelf);
            Assert.Equal(128, widgets.historyPreview.texture.width);
            Assert.Equal("00:00:00 ago", widgets.historyPreviewText.text);
            Assert.NotEqual(0x11, Ram(second));
            entry.OnPointerDown(Click);
            Assert.False(widgets.historyPreview.gameObject.activeSelf);
            Assert.Equal(0x11, Ram(second));
        }
    }

    // Counts how often a file built it.
    [System.Serializable]
    public class NotAState { public static int built; [System.Runtime.Serialization.OnDeserialized] void Built(System.Runtime.Serialization.StreamingContext c) => built++; }

    [Fact]
    public void AnUnreadableSlotIsSkippedInTheOverlay()
    {
        using TestScene t = Game(out _);
        Press(t, KeyCode.F2);
        // Plain text in slot 1's file must not stop the overlay from opening; the ten-second wait
        // fails the test if it hangs.
        File.WriteAllText(Path.Combine(Dir(t), "game.szst1"), "not a state");
        Assert.True(System.Threading.Tasks.Task.Run(() => Press(t, KeyCode.F3)).Wait(10000));
        List<SaveStateSlotWidget> cells = Cells(t.scene.slotOverlay.saveSlotControls);
        // The unreadable slot is left out, so slot 0 and "New Slot" are the only cells.
        Assert.Equal(2, cells.Count);
        Assert.Equal("New Slot", cells[1].text.text);

        // Slot info, slot load, the load list's preview and history build no other type, and close the file.
        Press(t, KeyCode.Escape);
        string other = Roms.Write(t.folder, "other.sfc", Roms.Image());
        Directory.CreateDirectory(Path.Combine(t.folder, "other.data.szsnes"));
        string[] files = { Path.Combine(Dir(t), "game.szst1"), Path.Combine(t.folder, "other.data.szsnes", "other.szst-last"), Path.Combine(t.folder, "other.data.szsnes", "other.szhistory") };
        // Each file is filled with a serialized object of a type that is not a state: slot 1, and
        // the other ROM's last-state and history files.
        foreach (string f in files)
            using (FileStream s = File.Create(f))
                new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(s, new NotAState());
        // Reading slot info from such a file throws.
        Assert.ThrowsAny<System.Exception>(() => t.scene.ui.GetSaveSlotData("1"));
        // Opening with FileMode.Open locks the file against sharing, so this line throws if the
        // step before left the file open. The same check follows the slot load, the load-list
        // preview and the history read during LoadGame.
        File.Open(files[0], FileMode.Open).Dispose();
        t.scene.ui.gameSaveData.saveSlot = 1;
        Press(t, KeyCode.F4);
        File.Open(files[0], FileMode.Open).Dispose();
        Assert.Null(t.scene.ui.GetLoadImage(other));
        File.Open(files[1], FileMode.Open).Dispose();
        Press(t, KeyCode.Escape);
        t.scene.menu.LoadGame(other);
        t.Frames(1);
        File.Open(files[2], FileMode.Open).Dispose();
        // No attempt built the foreign type, because its deserialization callback would have
        // counted it.
        Assert.Equal(0, NotAState.built);
    }

    [Fact]
    public void SettingsTurnHistoryAndItsWidgetsOff()
    {
        using TestScene t = Game(out _);
        MainMenuManager.MainMenuSettings settings = t.scene.menu.mainMenuSettings;
        // With history disabled, leaving still writes the last state but no history file.
        settings.historyDisabled = true;
        settings.historyWidgetDisabled = true;
        Press(t, KeyCode.Escape);
        Assert.True(File.Exists(Path.Combine(Dir(t), "game.szst-last")));
        Assert.False(File.Exists(Path.Combine(Dir(t), "game.szhistory")));
        WidgetManager w = t.scene.widgetManager;
        Assert.False(w.historyWidget.activeSelf);
        Assert.True(w.rewindWidget.activeSelf);
        settings.rewindWidgetDisabled = true;
        settings.historyWidgetDisabled = false;
        // UpdateHUD applies the changed widget settings, switching the rewind widget off and the
        // history widget back on.
        w.UpdateHUD();
        Assert.False(w.rewindWidget.activeSelf);
        Assert.True(w.historyWidget.activeSelf);
    }

    [Fact]
    public void RewindWidgetPreviewsAndLoadsTheChosenFramePausesAndSteps()
    {
        using TestScene t = Game(out _);
        MasterExecutor ex = t.scene.executor;
        WidgetManager w = t.scene.widgetManager;
        byte initial = Ram(t);
        Play(t, 0x11, 30);
        Play(t, 0x22, 30);
        Press(t, KeyCode.Escape);
        // Once the menu is open, eight frames run before the rewind widget is used.
        t.Frames(8);
        // The second oldest frame: one older frame is left to step back to.
        w.rewindSlider.value = 1f / (ex.GetNumRewindFrames() - 1);
        Assert.Equal(128, w.rewindPreview.texture.width);
        Assert.Equal(0x22, Ram(t));
        w.RewindLoad();
        Assert.Equal(0x11, Ram(t));
        w.RewindPause();
        w.RewindStepBackward();
        Assert.Equal(initial, Ram(t));
        w.RewindStepForward();
        // The frame number is read after the forward step, yet three frames later it is one
        // higher, so the step runs during a later update and not inside the call.
        int frame = ex.GetFrameNo();
        Press(t, KeyCode.Escape);
        t.Frames(3);
        Assert.Equal(frame + 1, ex.GetFrameNo());
        // Once resumed, each of the three frames advances the count, which gives frame + 4 in
        // total.
        w.RewindResume();
        t.Frames(3);
        Assert.Equal(frame + 4, ex.GetFrameNo());
    }
}
