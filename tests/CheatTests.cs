/*
 * Tests of the cheat feature, run through a TestScene that loads a ROM image and steps frames with
 * keys. Cheats come from a .cht beside the ROM, or from a saved .zcht in the game's save folder,
 * which takes precedence. They can also be imported from several .cht formats through the open
 * overlay. The tests edit cheats in the cheat overlay, check that closing it saves them, and check
 * that enabled codes change what the core memory map reads. The static helpers wrap the menu steps
 * that most tests repeat: opening the overlay, reloading a ROM, adding a cheat and editing a code
 * field.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using Xunit;

public class CheatTests
{
    /// <summary>
    /// Two cheats in the indented text format: Lives with two address=value codes and Jump with one
    /// dash-separated code. The tests expect the address=value codes to be stored with the '='
    /// removed, as in 7E0DBE05.
    /// </summary>
    const string TextFormatCheats = "cheat\n  name: Lives\n  code: 7E0DBE=05\n  code: 7E0DBF=06\n\ncheat\n  name: Jump\n  code: D9D8-9E88\n";

    /// <summary>
    /// Finds the Cheat entry in the second menu and clicks it. While a game runs, Escape and one
    /// more frame bring the menu up first. Returns the scene's overlay, which the click has made
    /// active.
    /// </summary>
    static CheatOverlay Open(TestScene t)
    {
        MainMenuMenuEntry entry = t.scene.menu.menus[1].entries.First(e => e.action == MainMenuMenuEntry.EntryAction.Cheat);
        if (t.scene.executor.IsExecuting())
        {
            t.Frames(1, KeyCode.Escape);
            t.Frames(1);
        }
        entry.OnClick();
        t.Frames(1);
        return t.scene.cheatOverlay;
    }

    static List<EmuUIInterface.CheatCode> Cheats(TestScene t) => t.scene.ui.cheatCodes;

    /// <summary>
    /// Leaves the running game and loads the image under the given name. That name decides which
    /// game.cht and game.zcht are looked up, so "other.sfc" finds none of the files written for
    /// "game".
    /// </summary>
    static void Reload(TestScene t, byte[] image, string name = "game.sfc")
    {
        t.Frames(1, KeyCode.Escape);
        t.Frames(1);
        t.LoadRom(image, name);
    }

    /// <summary>
    /// Reads through the core memory map, which is where the tests check that enabled cheats
    /// override memory.
    /// </summary>
    static byte Read(TestScene t, uint addr) => t.scene.executor.CoreMemoryMap.ReadMem(addr);

    // The code fields the overlay shows for the selected cheat, the trailing blank one last.
    static TMP_InputField[] CodeFields(CheatOverlay o)
    {
        // Passing false skips inactive fields. The description and cheat list fields sit under the
        // same parent, so they are filtered out.
        return o.cheatInputField.transform.parent.GetComponentsInChildren<TMP_InputField>(false)
            .Where(f => f != o.descriptionInputField && f != o.cheatInputField).ToArray();
    }

    /// <summary>
    /// Opens the add dialog, types the description and confirms it, then gives the overlay one
    /// frame to rebuild its list.
    /// </summary>
    static void Add(TestScene t, CheatOverlay o, string description)
    {
        o.OnAddCheatClick();
        o.descriptionInputField.text = description;
        o.OnAddNewCheatClick();
        t.Frames(1);
    }

    /// <summary>
    /// Setting the text alone does not store the code. Calling OnEnterCodeEdit does what ending an
    /// edit would do, so the code is checked and stored.
    /// </summary>
    static void EditCode(TestScene t, CheatOverlay o, int field, string text)
    {
        TMP_InputField f = CodeFields(o)[field];
        f.text = text;
        o.OnEnterCodeEdit(f);
        t.Frames(1);
    }

    /// <summary>
    /// The steps run in order. With only game.cht present, it is imported. A game.zcht in the save
    /// folder then wins over it, and its enabled code already applies, so a read gives 7. A ROM
    /// under another name leaves the table empty and the read unchanged.
    /// </summary>
    [Fact]
    public void LoadsZchtFromTheSaveFolderElseImportsTheChtBesideTheRomAndANewRomReplacesTheTable()
    {
        using (TestScene t = new TestScene())
        {
            t.Frames(1);
            File.WriteAllText(Path.Combine(t.folder, "game.cht"), TextFormatCheats);
            t.LoadRom(Roms.Image());
            Assert.Equal(new[] { "Lives", "Jump" }, Cheats(t).Select(c => c.description));
            Assert.Equal(new[] { "7E0DBE05", "7E0DBF06" }, Cheats(t)[0].cheatCodes);

            Directory.CreateDirectory(Path.Combine(t.folder, "game.data.szsnes"));
            File.WriteAllText(Path.Combine(t.folder, "game.data.szsnes", "game.zcht"),
                "{\"codes\":[{\"description\":\"Saved\",\"cheatCodes\":[\"7E0DBE07\"],\"enabled\":true,\"favorite\":true}]}");
            Reload(t, Roms.Image());
            Assert.Equal("Saved", Assert.Single(Cheats(t)).description);
            Assert.Equal(7, Read(t, 0x7E0DBE));

            Reload(t, Roms.Image(), "other.sfc");
            Assert.Empty(Cheats(t));
            Assert.NotEqual(7, Read(t, 0x7E0DBE));
        }
    }

    /// <summary>
    /// Return on the open overlay enables the first cheat; the reload asserts this. Escape closes
    /// the overlay and writes game.zcht. Deleting game.cht before the reload proves the cheats came
    /// back from game.zcht.
    /// </summary>
    [Fact]
    public void ClosingTheOverlaySavesTheCheatsToZchtAndTheyLoadBack()
    {
        using (TestScene t = new TestScene())
        {
            t.Frames(1);
            File.WriteAllText(Path.Combine(t.folder, "game.cht"), TextFormatCheats);
            t.LoadRom(Roms.Image());
            Open(t);
            t.Frames(1, KeyCode.Return);
            t.Frames(1);
            t.Frames(1, KeyCode.Escape);
            Assert.False(t.scene.cheatOverlay.gameObject.activeSelf);
            Assert.True(File.Exists(Path.Combine(t.folder, "game.data.szsnes", "game.zcht")));

            File.Delete(Path.Combine(t.folder, "game.cht"));
            Reload(t, Roms.Image());
            Assert.Equal(new[] { "Lives", "Jump" }, Cheats(t).Select(c => c.description));
            Assert.True(Cheats(t)[0].enabled);
            Assert.Equal(new[] { "7E0DBE05", "7E0DBF06" }, Cheats(t)[0].cheatCodes);
        }
    }

    /// <summary>
    /// Each record is the five head bytes, three zero bytes and the description padded with NULs to
    /// 20 characters, 28 bytes in all. The two "Lives" records share a description, and the import
    /// test expects them to be merged into one cheat with two codes.
    /// </summary>
    static byte[] BinaryFormatCheats()
    {
        List<byte> data = new List<byte>();
        foreach ((byte[] head, string desc) in new[] { (new byte[] { 0, 0x05, 0xBE, 0x0D, 0x7E }, "Lives"), (new byte[] { 0, 0x06, 0xBF, 0x0D, 0x7E }, "Lives"), (new byte[] { 0, 0x01, 0xC0, 0x0D, 0x7E }, "Jump") })
        {
            data.AddRange(head);
            data.AddRange(new byte[3]);
            data.AddRange(Encoding.ASCII.GetBytes(desc.PadRight(20, '\0')));
        }
        return data.ToArray();
    }

    /// <summary>
    /// Five file shapes: a key = value list, CSV rows, XML with a CDATA description, the indented
    /// text format and the binary records. Each must give Lives with two codes and Jump with one.
    /// The second value is the Jump code expected after import; the binary records give a different
    /// one from the others.
    /// </summary>
    public static IEnumerable<object[]> Formats()
    {
        yield return new object[] { Encoding.ASCII.GetBytes("cheats = 2\n\ncheat0_desc = \"Lives\"\ncheat0_code = \"7E0DBE05+7E0DBF06\"\ncheat0_enable = false\n\ncheat1_desc = \"Jump\"\ncheat1_code = \"D9D8-9E88\"\ncheat1_enable = false\n"), "D9D8-9E88" };
        yield return new object[] { Encoding.ASCII.GetBytes("\"1\",\"7E0DBE05\",\"Lives\"\n\"1\",\"7E0DBF06\",\"Lives\"\n\"0\",\"D9D8-9E88\",\"Jump\"\n"), "D9D8-9E88" };
        yield return new object[] { Encoding.ASCII.GetBytes("<?xml version=\"1.0\"?>\n<cartridge>\n  <cheat>\n    <description><![CDATA[Lives]]></description>\n    <code>7E0DBE05</code>\n    <code>7E0DBF06</code>\n  </cheat>\n  <cheat>\n    <description>Jump</description>\n    <code>D9D8-9E88</code>\n  </cheat>\n</cartridge>\n"), "D9D8-9E88" };
        yield return new object[] { Encoding.ASCII.GetBytes(TextFormatCheats), "D9D8-9E88" };
        yield return new object[] { BinaryFormatCheats(), "7E0DC001" };
    }

    /// <summary>
    /// The import is run while the overlay is open, and the load path is pointed at a folder that
    /// also holds a non-cheat file. The entry is picked by its file name. Afterwards the open
    /// overlay must be hidden, and the cheat overlay must show exactly two rows.
    /// </summary>
    [Theory]
    [MemberData(nameof(Formats))]
    public void ImportsAChtFileOfEachFormatThroughTheOpenOverlay(byte[] file, string jump)
    {
        using (TestScene t = new TestScene())
        {
            t.Frames(1);
            t.LoadRom(Roms.Image());
            string dir = Path.Combine(t.folder, "imports");
            Directory.CreateDirectory(dir);
            File.WriteAllBytes(Path.Combine(dir, "codes.cht"), file);
            File.WriteAllText(Path.Combine(dir, "notes.txt"), "x");
            CheatOverlay o = Open(t);
            t.scene.menu.mainMenuSettings.loadPath = dir;
            o.ImportCheats();
            t.Frames(1);
            Assert.True(t.scene.openOverlay.gameObject.activeSelf);
            t.scene.openOverlay.GetComponentsInChildren<LoadGameEntry>(false).Single(e => e.GetFilenameWithPath().EndsWith("codes.cht")).OnClicked();
            t.Frames(1);
            Assert.False(t.scene.openOverlay.gameObject.activeSelf);
            Assert.Equal(new[] { "Lives", "Jump" }, Cheats(t).Select(c => c.description));
            // Codes are compared upper-cased, so this assertion does not depend on the letter case
            // the import keeps.
            Assert.Equal(new[] { "7E0DBE05", "7E0DBF06" }, Cheats(t)[0].cheatCodes.Select(c => c.ToUpper()));
            Assert.Equal(new[] { jump }, Cheats(t)[1].cheatCodes);
            Assert.Equal(2, o.GetComponentsInChildren<CheatEntry>(false).Length);
        }
    }

    /// <summary>
    /// The surrounding spaces are trimmed from the description. A description of only spaces adds
    /// nothing: it shows the dialog and leaves the add panel hidden.
    /// </summary>
    [Fact]
    public void AddsCheatsWithADescriptionAndRefusesABlankOne()
    {
        using (TestScene t = new TestScene())
        {
            t.Frames(1);
            t.LoadRom(Roms.Image());
            CheatOverlay o = Open(t);
            Add(t, o, "  Lives  ");
            Assert.Equal("Lives", Assert.Single(Cheats(t)).description);
            Assert.Equal("Lives", Assert.Single(o.GetComponentsInChildren<CheatEntry>(false)).description.text);
            Assert.False(t.scene.dialog.gameObject.activeSelf);
            Add(t, o, "   ");
            Assert.Single(Cheats(t));
            Assert.True(t.scene.dialog.gameObject.activeSelf);
            Assert.False(o.addNew.activeSelf);
        }
    }

    /// <summary>
    /// A new cheat has a single blank field. Filling field 0 adds a new blank field 1, and filling
    /// that adds field 2, so codes are appended in order. Lower-case input is stored upper-cased.
    /// </summary>
    [Fact]
    public void EditsCodesRefusingBadOnesAndClearingAFieldDeletesItsCode()
    {
        using (TestScene t = new TestScene())
        {
            t.Frames(1);
            t.LoadRom(Roms.Image());
            CheatOverlay o = Open(t);
            Add(t, o, "Lives");
            Assert.Single(CodeFields(o));
            EditCode(t, o, 0, "7e0dbe05");
            EditCode(t, o, 1, "d9d8-9e88");
            Assert.Equal(new[] { "7E0DBE05", "D9D8-9E88" }, Cheats(t)[0].cheatCodes);
            Assert.Equal(new[] { "7E0DBE05", "D9D8-9E88", "" }, CodeFields(o).Select(f => f.text));
            // Each of these is refused with the invalid-code dialog: seven hex digits, a non-hex
            // digit, a plus sign and nine hex digits. The dialog is closed each time before the
            // next try.
            foreach (string bad in new[] { "7E0DBE0", "7E0DBE0G", "7E0D+BE05", "7E0DBE055" })
            {
                EditCode(t, o, 2, bad);
                Assert.True(t.scene.dialog.gameObject.activeSelf);
                Assert.Equal("INVALID CHEAT CODE", t.scene.dialog.title.text);
                t.scene.dialog.OnClose();
            }
            EditCode(t, o, 0, "7E0DBF06");
            Assert.Equal(new[] { "7E0DBF06", "D9D8-9E88" }, Cheats(t)[0].cheatCodes);
            // Clearing field 0 deletes its code, which leaves D9D8-9E88 in field 0. Field 1 is
            // then the trailing blank one, so clearing it changes nothing.
            EditCode(t, o, 0, "");
            Assert.Equal(new[] { "D9D8-9E88" }, Cheats(t)[0].cheatCodes);
            EditCode(t, o, 1, "");
            Assert.Equal(new[] { "D9D8-9E88" }, Cheats(t)[0].cheatCodes);
        }
    }

    [Fact]
    public void DeletesTheSelectedCheatAndClearsAllOnlyAfterYes()
    {
        using (TestScene t = new TestScene())
        {
            t.Frames(1);
            File.WriteAllText(Path.Combine(t.folder, "game.cht"), TextFormatCheats);
            t.LoadRom(Roms.Image());
            CheatOverlay o = Open(t);
            // DownArrow moves the selection to Jump, so the delete removes Jump and keeps Lives.
            t.Frames(1, KeyCode.DownArrow);
            t.Frames(1);
            o.OnDelete();
            t.Frames(1);
            Assert.Equal("Lives", Assert.Single(Cheats(t)).description);
            Assert.Single(o.GetComponentsInChildren<CheatEntry>(false));

            // The first clear is answered with close, which keeps the cheat. Only the second one,
            // answered with accept, empties both the table and the rows.
            o.ClearCheats();
            t.Frames(1);
            t.scene.dialog.OnClose();
            Assert.Single(Cheats(t));
            o.ClearCheats();
            t.Frames(1);
            t.scene.dialog.OnAccept();
            t.Frames(1);
            Assert.Empty(Cheats(t));
            Assert.Empty(o.GetComponentsInChildren<CheatEntry>(false));
            // Accept, top and down on the empty list log no error and keep the selection at 0.
            TextWriter stderr = Console.Error;
            StringWriter log = new StringWriter();
            Console.SetError(log);
            // Return, S and DownArrow are the toggle, favourite and move keys. They are run on an
            // empty list, with standard error captured for the empty-string check.
            foreach (KeyCode key in new[] { KeyCode.Return, KeyCode.S, KeyCode.DownArrow })
            {
                t.Frames(1, key);
                t.Frames(1);
            }
            Console.SetError(stderr);
            Assert.Equal("", log.ToString());
            Assert.Equal(0, o.scrollViewControls._curEntry);
            // Adding after a clear still works, and Escape saves the new cheat to game.zcht.
            Add(t, o, "After");
            t.Frames(1, KeyCode.Escape);
            Assert.Equal("After", Assert.Single(Cheats(t)).description);
            Assert.Contains("After", File.ReadAllText(Path.Combine(t.folder, "game.data.szsnes", "game.zcht")));
        }
    }

    [Fact]
    public void TogglesEnabledAndFavouriteByKeyAndClickWithAtMostTenFavourites()
    {
        using (TestScene t = new TestScene())
        {
            t.Frames(1);
            t.LoadRom(Roms.Image());
            CheatOverlay o = Open(t);
            // Twelve cheats, so two more than the ten favourites that are allowed.
            for (int i = 0; i < 12; ++i)
            {
                Add(t, o, "C" + i);
            }
            CheatEntry[] rows = o.GetComponentsInChildren<CheatEntry>(false);
            rows[0].ToggleOn();
            Assert.True(Cheats(t)[0].enabled);
            Assert.Same(rows[0].enableOn, rows[0].enabledImage.sprite);
            // Return toggles the selected row, here row 0, and turns off the cheat that ToggleOn
            // enabled. The sprite follows the flag.
            t.Frames(1, KeyCode.Return);
            Assert.False(Cheats(t)[0].enabled);
            Assert.Same(rows[0].enableOff, rows[0].enabledImage.sprite);

            for (int i = 0; i < 10; ++i)
            {
                rows[i].ToggleFavorite();
            }
            // The eleventh favourite is refused by click. The twelfth is refused by the S key on
            // the selected row.
            rows[10].ToggleFavorite();
            Assert.False(Cheats(t)[10].favorite);
            Assert.Same(rows[10].favoriteOff, rows[10].favoriteImage.sprite);
            t.scene.cheatOverlay.scrollViewControls.OnSelected(11);
            t.Frames(1, KeyCode.S);
            Assert.False(Cheats(t)[11].favorite);
            // Unfavouriting row 0 frees a slot, so row 10 can now become a favourite and the count
            // stays at ten.
            t.scene.cheatOverlay.scrollViewControls.OnSelected(0);
            t.Frames(1);
            t.Frames(1, KeyCode.S);
            Assert.False(Cheats(t)[0].favorite);
            Assert.Same(rows[0].favoriteOff, rows[0].favoriteImage.sprite);
            rows[10].ToggleFavorite();
            Assert.True(Cheats(t)[10].favorite);
            Assert.Equal(10, Cheats(t).Count(c => c.favorite));
        }
    }

    [Fact]
    public void EnabledCheatsOverrideReadsIncludingGameGenieAndWorkRamMirrorsAndTheMenuShowsFavourites()
    {
        using (TestScene t = new TestScene())
        {
            t.Frames(1);
            byte[] rom = Roms.Image();
            // Sets a ROM byte that the assertion at 0x00F36D reads back as 0x11. The Game Genie
            // code in Lives later changes this read.
            rom[0x736D] = 0x11;
            // Lives has a work RAM code and a Game Genie code; Plain is never enabled. The writes
            // below set values that the cheats must override.
            File.WriteAllText(Path.Combine(t.folder, "game.cht"), "cheat\n  name: Lives\n  code: 7E0DBE=05\n  code: 3CE1-A70D\n\ncheat\n  name: Plain\n  code: 7E0123=09\n");
            t.LoadRom(rom);
            MainMemoryMap map = t.scene.executor.CoreMemoryMap;
            map.WriteMem(0x7E0DBE, 0x33);
            map.WriteMem(0x7E0123, 0x44);
            Assert.Equal(0x33, Read(t, 0x000DBE));
            Assert.Equal(0x11, Read(t, 0x00F36D));

            CheatOverlay o = Open(t);
            CheatEntry[] rows = o.GetComponentsInChildren<CheatEntry>(false);
            rows[0].ToggleOn();
            rows[0].ToggleFavorite();
            t.Frames(1, KeyCode.Escape);
            // The enabled code at 7E0DBE also covers the low-bank mirrors of that address in banks
            // 00, 3F, 80 and BF.
            foreach (uint addr in new uint[] { 0x7E0DBE, 0x000DBE, 0x3F0DBE, 0x800DBE, 0xBF0DBE })
            {
                Assert.Equal(0x05, Read(t, addr));
            }
            Assert.Equal(0xEA, Read(t, 0x00F36D));
            Assert.Equal(0x44, Read(t, 0x7E0123));
            // The favourite fills the first menu slot and shows spriteB while its cheat is
            // enabled. The second slot shows only its number label and no image.
            Assert.Equal("      Lives", t.scene.menu.cheatCodeEntries[0].text.text);
            Assert.Same(t.scene.menu.cheatCodeEntries[0].spriteB, t.scene.menu.cheatCodeEntries[0].image.sprite);
            Assert.Equal("1.", t.scene.menu.cheatCodeEntries[1].text.text);
            Assert.False(t.scene.menu.cheatCodeEntries[1].image.gameObject.activeSelf);

            // The returned overlay is the same object as o, so the rows are read from o. Turning
            // Lives off restores the written 0x33 on every address and the ROM byte, and the menu
            // image goes back to spriteA.
            Open(t);
            rows = o.GetComponentsInChildren<CheatEntry>(false);
            rows[0].ToggleOn();
            t.Frames(1, KeyCode.Escape);
            Assert.Equal(0x33, Read(t, 0x7E0DBE));
            Assert.Equal(0x33, Read(t, 0x800DBE));
            Assert.Equal(0x11, Read(t, 0x00F36D));
            Assert.Same(t.scene.menu.cheatCodeEntries[0].spriteA, t.scene.menu.cheatCodeEntries[0].image.sprite);
        }
    }

    [Fact]
    public void LowerCaseAndColonCodesFromACsvChtApplyWithTheirMirrors()
    {
        using (TestScene t = new TestScene())
        {
            t.Frames(1);
            // CSV rows with a lower-case code and an address:value code. They are kept as written
            // but must still apply.
            File.WriteAllText(Path.Combine(t.folder, "game.cht"), "\"1\",\"7e0dc007\",\"Lives\"\n\"1\",\"7E0DC1:08\",\"Lives\"\n");
            t.LoadRom(Roms.Image());
            Assert.Equal(new[] { "7e0dc007", "7E0DC1:08" }, Cheats(t)[0].cheatCodes);
            // The flag is set in the table directly. CheatCodeRefresh then applies it without the
            // overlay.
            Cheats(t)[0].enabled = true;
            t.scene.menu.CheatCodeRefresh();
            Assert.Equal(0x07, Read(t, 0x000DC0));
            Assert.Equal(0x08, Read(t, 0x7E0DC1));
            Assert.Equal(0x08, Read(t, 0x800DC1));
        }
    }

    [Fact]
    public void WorkRamCodesAboveTheLowMirrorDoNotOverrideRomInTheLowBanks()
    {
        using (TestScene t = new TestScene())
        {
            t.Frames(1);
            byte[] rom = Roms.Image();
            rom[0x736D] = 0x11;
            t.LoadRom(rom);
            // The offset F36D is above the part of work RAM that banks 00 and 80 mirror. So the
            // code changes 7EF36D while those banks still read the ROM byte 0x11.
            Cheats(t).Add(new EmuUIInterface.CheatCode { description = "Health", cheatCodes = new List<string> { "7EF36DA0" }, enabled = true });
            t.scene.menu.CheatCodeRefresh();
            Assert.Equal(0xA0, Read(t, 0x7EF36D));
            Assert.Equal(0x11, Read(t, 0x00F36D));
            Assert.Equal(0x11, Read(t, 0x80F36D));
        }
    }

    [Fact]
    public void AFavouriteChosenInTheGameMenuTogglesItsCheatAndSavesIt()
    {
        using (TestScene t = new TestScene())
        {
            t.Frames(1);
            File.WriteAllText(Path.Combine(t.folder, "game.cht"), "cheat\n  name: Lives\n  code: 7E0DBE=05\n");
            t.LoadRom(Roms.Image());
            t.scene.executor.CoreMemoryMap.WriteMem(0x7E0DBE, 0x33);
            CheatOverlay o = Open(t);
            o.GetComponentsInChildren<CheatEntry>(false)[0].ToggleFavorite();
            t.Frames(1, KeyCode.Escape);
            // The key sequence moves through the game menu to the favourite slot, and Return
            // toggles its cheat. Afterwards the code applies, the slot shows spriteB, and the
            // saved file records it as enabled.
            foreach (KeyCode key in new[] { KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.RightArrow, KeyCode.Return })
            {
                t.Frames(1);
                t.Frames(1, key);
            }
            Assert.Equal(0x05, Read(t, 0x7E0DBE));
            Assert.Same(t.scene.menu.cheatCodeEntries[0].spriteB, t.scene.menu.cheatCodeEntries[0].image.sprite);
            Assert.Contains("\"enabled\":true", File.ReadAllText(Path.Combine(t.folder, "game.data.szsnes", "game.zcht")));
            t.Frames(1);
            // A second Return on the same slot turns the cheat off again. The read goes back to
            // 0x33 and the image back to spriteA.
            t.Frames(1, KeyCode.Return);
            Assert.Equal(0x33, Read(t, 0x7E0DBE));
            Assert.Same(t.scene.menu.cheatCodeEntries[0].spriteA, t.scene.menu.cheatCodeEntries[0].image.sprite);
        }
    }
}
