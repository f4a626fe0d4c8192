/*
 * Lists the emulator's cheat codes and edits them in place. OnEnable binds cheatCodes to
 * uiInterface.cheatCodes and builds one CheatEntry row per cheat, and OnDisable saves them. Moving
 * the selection rebuilds a column of input fields holding the selected cheat's codes: clearing a
 * field deletes a code, editing one replaces it, and filling the trailing blank field appends one.
 * Accept toggles the selected cheat on or off and the top button toggles its favorite flag, with
 * at most 10 favorites. Import, clear-all, add and delete all change the shared list and rebuild
 * the rows.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class CheatOverlay : MonoBehaviour
{
    public CheatEntry cheatEntry;
    public ScrollViewControls scrollViewControls;
    public TMP_InputField cheatInputField;
    public TMP_InputField descriptionInputField;
    public GameObject addNew;
    public GameObject cheatHeader;
    private List<CheatEntry> cheatEntries = new List<CheatEntry>();
    /// <summary>
    /// The same list object as uiInterface.cheatCodes, so additions and removals here change the
    /// emulator's list; OnClearAll rebinds it after replacing that list.
    /// </summary>
    private List<EmuUIInterface.CheatCode> cheatCodes;

    void Awake()
    {
        // Subscribed once in Awake, so selection changes rebuild the code fields across repeated
        // enable and disable.
        scrollViewControls.onEntryChanged += OnEntryChanged;
    }

    void OnEnable()
    {
        cheatHeader.gameObject.SetActive(false);
        MainMenuManager.Instance.AudioOpenOverlay();
        MainMenuManager.Instance.overlays.Add(gameObject);
        cheatCodes = MainMenuManager.Instance.uiInterface.cheatCodes;
        RefreshCheatCodes();
    }
    void OnDisable()
    {
        MainMenuManager.Instance.overlays.Remove(gameObject);
        MainMenuManager.Instance.CheatCodeRefresh();
        MainMenuManager.Instance.uiInterface.SaveCheatCodes();
    }

    private void Update()
    {
        if (ZInputSystem.Instance.EscapePressed(false))
        {
            gameObject.SetActive(false);
        }
        // With no cheats (e.g. after clearing them all) accept and top do nothing.
        if (ZInputSystem.Instance.AcceptPressedUI() == true && cheatCodes.Count > 0)
        {
            var entry = cheatCodes[scrollViewControls._curEntry];
            entry.enabled = !entry.enabled;
            UpdateCheatCodeIcons();
        }
        if (ZInputSystem.Instance.TopButtonPressedUI() == true && cheatCodes.Count > 0)
        {
            var entry = cheatCodes[scrollViewControls._curEntry];
            // Unfavoriting is always allowed; favoriting only while fewer than 10 are set.
            if (entry.favorite || CanAddMoreFavorites())
                entry.favorite = !entry.favorite;
            UpdateCheatCodeIcons();
        }
    }

    void UpdateCheatCodeIcons()
    {
        foreach (var entry in cheatEntries)
        {
            entry.UpdateIcons();
        }
    }

    /// <summary>
    /// Destroys all rows and rebuilds them from cheatCodes in order, giving each row its list index
    /// for the scroll controls; the template row stays hidden.
    /// </summary>
    void RefreshCheatCodes()
    {
        foreach (var entry in cheatEntries)
        {
            Destroy(entry.gameObject);
        }
        scrollViewControls.Reset();

        cheatEntry.gameObject.SetActive(false);
        cheatEntries = new List<CheatEntry>();
        int i = 0;
        foreach (var code in cheatCodes)
        {
            CheatEntry entry = Instantiate(cheatEntry, cheatEntry.transform.parent);
            entry.Init(code.description, code, this);
            entry.gameObject.SetActive(true);
            cheatEntries.Add(entry);
            ScrollViewControlEntry controlEntry = entry.GetComponent<ScrollViewControlEntry>();
            controlEntry.Init(i);
            scrollViewControls.entries.Add(controlEntry);
            ++i;
        }
        scrollViewControls.UpdateSelectedEntry();
    }

    public void ImportCheats()
    {
        // The chosen .cht path goes to OnAccept, which imports through uiInterface and rebuilds
        // the rows.
        MainMenuManager.Instance.GenericOpenOverlay(new string[]{".cht"}, OnAccept);
    }

    void OnAccept(string filename)
    {
        Debug.Log("Import: " + filename);
        MainMenuManager.Instance.uiInterface.ImportCheatCodes(filename);
        RefreshCheatCodes();
    }

    public void ClearCheats()
    {
        MainMenuManager.Instance.ShowBasicDialogYesNo("Clear Cheats", "Are you sure you want to clear all cheats?", OnClearAll);
    }

    void OnClearAll()
    {
        MainMenuManager.Instance.uiInterface.cheatCodes = new List<EmuUIInterface.CheatCode>();
        cheatCodes = MainMenuManager.Instance.uiInterface.cheatCodes;
        RefreshCheatCodes();
    }

    /// <summary>
    /// Recounts favorites across all cheats on each call.
    /// </summary>
    public bool CanAddMoreFavorites()
    {
        int numFavs = 0;
        foreach (var entry in cheatCodes)
        {
            numFavs += (entry.favorite ? 1 : 0);
        }
        return numFavs < 10;
    }

    private List<TMP_InputField> cheatInputFields = new List<TMP_InputField>();
    /// <summary>
    /// Rebuilds one code field per code of the selected cheat, plus one blank field for adding while
    /// there are fewer than 12.
    /// </summary>
    void OnEntryChanged()
    {
        cheatInputField.gameObject.SetActive(false);
        foreach (var entry in cheatInputFields)
        {
            Destroy(entry.gameObject);
        }
        cheatInputFields = new List<TMP_InputField>();
        // A selection past the end, as in an empty list, leaves no fields and hides the header.
        if (scrollViewControls._curEntry >= cheatCodes.Count)
        {
            cheatHeader.gameObject.SetActive(false);
            return;
        }
        foreach (var code in cheatCodes[scrollViewControls._curEntry].cheatCodes)
        {
            TMP_InputField entry = Instantiate<TMP_InputField>(cheatInputField, cheatInputField.transform.parent);
            entry.gameObject.SetActive(true);
            entry.text = code;
            cheatInputFields.Add(entry);
        }
        // add an extra for adding a new code to this cheat
        if (cheatInputFields.Count < 12)
        {
            TMP_InputField entry = Instantiate<TMP_InputField>(cheatInputField, cheatInputField.transform.parent);
            entry.gameObject.SetActive(true);
            cheatInputFields.Add(entry);
        }
        cheatHeader.gameObject.SetActive(cheatInputFields.Count > 0);
    }

    /// <summary>
    /// Applies an edit from one code field, matching the field to a code by its position in
    /// cheatInputFields; text is upper-cased first, so lower-case hex is accepted.
    /// </summary>
    public void OnEnterCodeEdit(TMP_InputField inputField)
    {
        string newCode = inputField.text.ToUpper();
        var cheatCode = cheatCodes[scrollViewControls._curEntry];
        // Clearing a field deletes its code; clearing the trailing blank field, whose position
        // equals the code count, changes nothing.
        if (string.IsNullOrEmpty(newCode))
        {
            int index = 0;
            foreach (var entry in cheatInputFields)
            {
                if (entry == inputField && index < cheatCode.cheatCodes.Count)
                {
                    cheatCode.cheatCodes.RemoveAt(index);
                    OnEntryChanged();
                    return;
                }
                ++index;
            }
        }
        else
        {
            // Valid codes are eight hex digits, e.g. 12AB34CD, or four digits, a dash and four
            // digits, e.g. 12AB-34CD; the dashed form is stored as typed.
            bool valid = false;
            if (newCode.Length == 8)
            {
                valid = true;
                for (int i=0; i<newCode.Length; ++i)
                {
                    if (!IsHex(newCode[i]))
                    {
                        valid = false;
                    }
                }
            }
            else if (newCode.Length == 9)
            {
                valid = true;
                for (int i=0; i<newCode.Length; ++i)
                {
                    if (i==4)
                    {
                        if (newCode[i] != '-')
                        {
                            valid=false;
                        }
                    }
                    else if (!IsHex(newCode[i]))
                    {
                        valid = false;
                    }
                }
            }
            if (!valid)
            {
                MainMenuManager.Instance.ShowBasicDialog("INVALID CHEAT CODE", "Invalid cheat code: Must be in a XXXXXXXX or XXXX-XXXX format using only hex values.");
                return;
            }
            
            int index = 0;
            foreach (var entry in cheatInputFields)
            {
                if (entry == inputField && index < cheatCode.cheatCodes.Count)
                {
                    cheatCode.cheatCodes[index] = newCode;
                    OnEntryChanged();
                    return;
                }
                ++index;
            }
            // No existing code matched, so the edit came from the trailing blank field and is
            // appended; with one code, filling the second field adds a second code.
            cheatCode.cheatCodes.Add(newCode);
            OnEntryChanged();
        }   
    }

    /// <summary>
    /// Removes the selected cheat; a selection past the end does nothing.
    /// </summary>
    public void OnDelete()
    {
        if (cheatCodes.Count > scrollViewControls._curEntry)
        {
            cheatCodes.RemoveAt(scrollViewControls._curEntry);
            RefreshCheatCodes();
        }
    }

    bool IsHex(char c)
    {
        return (c >= '0' && c <= '9') || (c >= 'A' && c <= 'F');
    }

    public void OnAddCheatClick()
    {
        descriptionInputField.text = "";
        addNew.gameObject.SetActive(true);
    }

    /// <summary>
    /// Adds a cheat with the trimmed description and no codes at the end of the list. A blank
    /// description shows an error instead, and the add panel closes either way.
    /// </summary>
    public void OnAddNewCheatClick()
    {
        if (!string.IsNullOrEmpty(descriptionInputField.text.Trim()))
        {
            var code = new EmuUIInterface.CheatCode();
            code.description = descriptionInputField.text.Trim();
            code.cheatCodes = new List<string>();
            MainMenuManager.Instance.uiInterface.cheatCodes.Add(code);
            RefreshCheatCodes();
        }
        else
        {
            MainMenuManager.Instance.ShowBasicDialog("Error", "Invalid description.");
        }

        addNew.gameObject.SetActive(false);
    }
}
