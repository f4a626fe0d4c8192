/*
 * Runs a key-binding overlay with a global tab (tab 0) and per-controller tabs (1 upward), editing
 * the input data in the main menu settings through ZInputSystem. Start initialises every entry and
 * opens tab 1. OnEnable and OnDisable add and remove the object in MainMenuManager's overlays
 * list. tabNo records the open tab, and it decides both which entry set is refreshed and whose
 * bindings the default buttons replace. While capture mode is on, Update waits for ZInputSystem to
 * report a key or button for the pending input, or for escape to cancel; otherwise escape hides
 * the overlay.
 */
using System;
using TMPro;
using UnityEngine;

public class InputOverlay : MonoBehaviour
{
	private void Start()
	{
		foreach (UIInputEntry globalEntry in this.globalInputEntries)
		{
			globalEntry.Init(this);
		}
		foreach (UIInputEntry controllerEntry in this.controllerInputEntries)
		{
			controllerEntry.Init(this);
		}
		// Controller numbers here are zero-based, and tabs are shifted by one because tab 0 is
		// global, so 0 opens tab 1.
		this.SetController(0);
	}

	private void OnEnable()
	{
		MainMenuManager.Instance.AudioOpenOverlay();
		MainMenuManager.Instance.overlays.Add(base.gameObject);
		// Each enable starts outside capture mode.
		this.pressAnyKeyMode = false;
	}

	private void OnDisable()
	{
		MainMenuManager.Instance.overlays.Remove(base.gameObject);
		this.pressAnyKeyMode = false;
	}

	public void SetGlobal()
	{
		this.globalInputs.SetActive(true);
		this.controllerInputs.SetActive(false);
		this.SetTab(0);
		foreach (UIInputEntry globalEntry in this.globalInputEntries)
		{
			globalEntry.UpdateEntry(0);
		}
		this.tabNo = 0;
	}

	public void SetController(int controlNo)
	{
		this.globalInputs.SetActive(false);
		this.controllerInputs.SetActive(true);
		this.SetTab(controlNo + 1);
		// The field shows the one-based number, so controlNo 2 shows "3". The gamepad default
		// buttons read their number back from this field.
		this.inputField.text = (controlNo + 1).ToString();
		foreach (UIInputEntry controllerEntry in this.controllerInputEntries)
		{
			controllerEntry.UpdateEntry(controlNo + 1);
		}
		this.tabNo = controlNo + 1;
	}

	public void SetGlobalDefaults()
	{
		// The old bindings are removed before the defaults are written. Global bindings use
		// controller number 0.
		ZInputSystem.Instance.RemoveInputDataOfController(MainMenuManager.Instance.mainMenuSettings.inputData, 0);
		ZInputSystem.SetDefaultGlobals(MainMenuManager.Instance.mainMenuSettings.inputData);
		this.UpdateAllEntries();
	}

	public void SetControllerDefaultsKeyboard()
	{
		// tabNo makes this act on whichever tab is open; on the global tab that is 0.
		ZInputSystem.Instance.RemoveInputDataOfController(MainMenuManager.Instance.mainMenuSettings.inputData, this.tabNo);
		ZInputSystem.SetDefaultControllerKeyboard(MainMenuManager.Instance.mainMenuSettings.inputData, this.tabNo);
		this.UpdateAllEntries();
	}

	public void SetControllerDefaultsGamepad()
	{
		// A blank or non-numeric field gives controller 1. Parsed values are clamped to 1..5, e.g.
		// "9" gives 5.
		int controllerNo = int.TryParse(this.inputField.text, out int typedNo) ? Mathf.Clamp(typedNo, 1, 5) : 1;
		ZInputSystem.Instance.RemoveInputDataOfController(MainMenuManager.Instance.mainMenuSettings.inputData, this.tabNo);
		// tabNo chooses which bindings are replaced, while controllerNo, taken from the field, is
		// passed separately.
		ZInputSystem.SetDefaultControllerGamepad(MainMenuManager.Instance.mainMenuSettings.inputData, this.tabNo, controllerNo);
		this.UpdateAllEntries();
	}

	public void SetControllerDefaultsKeyboardAndGamepad()
	{
		// Parsing follows the same rules as SetControllerDefaultsGamepad: the same clamp and the
		// same fallback to 1.
		int controllerNo = int.TryParse(this.inputField.text, out int typedNo) ? Mathf.Clamp(typedNo, 1, 5) : 1;
		ZInputSystem.Instance.RemoveInputDataOfController(MainMenuManager.Instance.mainMenuSettings.inputData, this.tabNo);
		ZInputSystem.SetDefaultControllerGamepadAndKeyboard(MainMenuManager.Instance.mainMenuSettings.inputData, this.tabNo, controllerNo);
		this.UpdateAllEntries();
	}

	private void UpdateAllEntries()
	{
		// Tab 0 refreshes the global set. Any other tab refreshes the controller set for that tab
		// number.
		if (this.tabNo == 0)
		{
			foreach (UIInputEntry globalEntry in this.globalInputEntries)
			{
				globalEntry.UpdateEntry(0);
			}
			return;
		}
		foreach (UIInputEntry controllerEntry in this.controllerInputEntries)
		{
			controllerEntry.UpdateEntry(this.tabNo);
		}
	}

	private void SetTab(int idx)
	{
		for (int i = 0; i < this.tabs.Length; i++)
		{
			// At most one tab is enabled. An index past the end enables none.
			this.tabs[i].SetTabEnabled(i == idx);
		}
	}

	public void SetPressAny(string title, ZInputSystem.Input input)
	{
		this.pressAnyTitle.text = title;
		this.pressAnyPrompt.SetActive(true);
		this.pressAnyKeyMode = true;
		// The stored input is handed to CheckForAnyKeyOrButton every frame until a key arrives or
		// escape is pressed.
		this.pressAnyKeyInput = input;
	}

	public void ClosePressAny()
	{
		this.pressAnyPrompt.SetActive(false);
		this.pressAnyKeyMode = false;
	}

	private void Update()
	{
		if (this.pressAnyKeyMode)
		{
			if (ZInputSystem.Instance.CheckForAnyKeyOrButton(this.pressAnyKeyInput))
			{
				this.pressAnyKeyMode = false;
				this.pressAnyPrompt.SetActive(false);
				this.UpdateAllEntries();
				return;
			}
			if (ZInputSystem.Instance.EscapePressed(false))
			{
				this.pressAnyKeyMode = false;
				// On cancel, the pending input is given controller 0 and type None before the
				// entries are redrawn.
				this.pressAnyKeyInput.controllerNo = 0;
				this.pressAnyKeyInput.ctrlType = ZInputSystem.ControllerType.None;
				this.pressAnyPrompt.SetActive(false);
				this.UpdateAllEntries();
				return;
			}
		}
		else if (ZInputSystem.Instance.EscapePressed(false))
		{
			// Deactivating the object runs OnDisable, which removes it from the overlays list.
			base.gameObject.SetActive(false);
		}
	}

	public UITab[] tabs;

	public GameObject globalInputs;

	public GameObject controllerInputs;

	public TMP_InputField inputField;

	public UIInputEntry[] globalInputEntries;

	public UIInputEntry[] controllerInputEntries;

	public GameObject pressAnyPrompt;

	public TextMeshProUGUI pressAnyTitle;

	private int tabNo;

	private ZInputSystem.Input pressAnyKeyInput;

	private bool pressAnyKeyMode;
}
