/*
 * Shows one row of the load list, which stands for a file, a folder or a drive. It keeps the full
 * path and list index and passes pointer hover and clicks to LoadGameOverlay. Init must run first,
 * because SetEnhancement reads _isFolder, _fileName and _originColor. Hover and click both branch
 * on the folder flag: folders call OnDirSelected and ChangeFolder, and files call OnSelected and
 * LoadGame.
 */
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class LoadGameEntry : MonoBehaviour, IPointerEnterHandler, IEventSystemHandler
{
	public void Init(LoadGameOverlay overlay, int index, string fname, bool isEnhanced, bool isDir, bool isDrive, Color displayColor, string displayName = "")
	{
		this._isFolder = isDir;
		this._overlay = overlay;
		this._fileName = fname;
		// The label comes from an explicit display name first, then the raw path for drives, then
		// the last path segment. For example, "C:/roms/game.bin" shows "game.bin".
		if (displayName != "")
		{
			this.fileName.text = displayName;
		}
		else if (isDrive)
		{
			this.fileName.text = fname;
		}
		else
		{
			this.fileName.text = Path.GetFileName(fname);
		}
		// This must be set before SetEnhancement, which uses it as the text colour for entries
		// that are not enhanced.
		this._originColor = displayColor;
		this.SetEnhancement(isEnhanced);
		this._index = index;
	}

	public string GetFilename()
	{
		// Drops both the directory and the extension, so "C:/roms/game.bin" gives "game".
		return Path.GetFileNameWithoutExtension(this._fileName);
	}

	public string GetFilenameWithPath()
	{
		return this._fileName;
	}

	/// <summary>
	/// Folders show the directory icon. A per-game save with enhancements disabled shows the off
	/// star, but the text keeps the enhanced colour.
	/// </summary>
	public void SetEnhancement(bool isEnhanced)
	{
		this.starred.sprite = (this._isFolder ? this.directory : (isEnhanced ? this.starOn : this.file));
		// The per-game lookup is keyed by the full stored path, not the displayed name.
		EmuUIInterface.GameSpecificData gameSpecificSave = MainMenuManager.Instance.GetGameSpecificSave(this._fileName);
		if (gameSpecificSave != null && gameSpecificSave.enhancementsDisabled && isEnhanced)
		{
			this.starred.sprite = this.starOff;
		}
		this.fileName.color = (isEnhanced ? this.enhancedColor : this._originColor);
	}

	public RectTransform GetRectTransform()
	{
		return this.rect;
	}

	public void SetSelected(bool isSelected)
	{
		this.selected.gameObject.SetActive(isSelected);
	}

	public void OnClicked()
	{
		if (this._isFolder)
		{
			// Folders open in the overlay instead of loading.
			this._overlay.ChangeFolder(this._fileName);
			return;
		}
		this._overlay.LoadGame(this._fileName, true);
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		if (this._isFolder)
		{
			this._overlay.OnDirSelected(this._index);
			return;
		}
		this._overlay.OnSelected(this._index);
	}

	public int GetIndex()
	{
		return this._index;
	}

	public RectTransform rect;

	public TextMeshProUGUI fileName;

	public Image selected;

	public Image starred;

	public Sprite directory;

	public Sprite starOn;

	public Sprite starOff;

	public Sprite file;

	public Color enhancedColor;

	private bool _isFolder;

	private int _index;

	private string _fileName;

	private LoadGameOverlay _overlay;

	private Color _originColor;
}
